using System.Windows;

namespace eSign.Components
{
    /// <summary>
    /// Interaction logic for FirstRunWindow.xaml
    /// </summary>
    public partial class FirstRunWindow : Window
    {
        private readonly bool _askV1Usage;

        /// <summary>
        /// The replace question is shown only when an older edition is installed.
        /// </summary>
        public FirstRunWindow(bool askV1Usage)
        {
            _askV1Usage = askV1Usage;
            InitializeComponent();
            chkReplace.Visibility = askV1Usage ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Read once the window is closed; closing by the title bar keeps the box's state.
        /// </summary>
        public bool Replace
        {
            get { return _askV1Usage && chkReplace.IsChecked == true; }
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
