/*
 * The main window brings itself to the front once it has loaded and then checks the migration
 * state. If that state asks for an import, a modal question window is shown, and its answer either
 * starts the import or records the refusal.
 */
using System.Windows;

namespace eSign.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
            Focus();
            AskForImportUserData();
        }

        void AskForImportUserData()
        {
            var state = Core.Migrations.Migration.GetImportState();

            if (state == Core.Migrations.ImportState.AskForImport)
            {
                var wnd = new WndAskForImportData()
                {
                    Owner = this,
                };

                wnd.ShowDialog();

                // Answer stays 0 when the question window is closed without a button; like
                // ANSWER_CANCEL, that matches no case, so nothing is done.
                switch(wnd.Answer)
                {
                    case WndAskForImportData.ANSWER_YES:
                        Core.Migrations.Migration.ImportDataFromV1();
                        break;

                    case WndAskForImportData.ANSWER_NO:
                        Core.Migrations.Migration.IgnoreImportData();
                        break;
                }
            }
        }
    }
}
