/*
 * A question window that stores the pressed button's constant in Answer and then closes; the
 * opener reads Answer after ShowDialog returns. Answer stays 0 if the window is closed any other
 * way.
 */
using System.Windows;
using System.Windows.Controls;

namespace eSign.UI
{
    public partial class WndAskForImportData : Window
    {
        public const int ANSWER_YES = 1;
        public const int ANSWER_NO = 2;
        public const int ANSWER_CANCEL = 3;

        public WndAskForImportData()
        {
            InitializeComponent();
        }

        public int Answer { get; set; }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            Answer = ANSWER_YES;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            Answer = ANSWER_NO;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Answer = ANSWER_CANCEL;
            Close();
        }
    }
}
