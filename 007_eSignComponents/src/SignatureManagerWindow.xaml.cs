/*
 * Edits one folder of signature appearances through a SignaturesVM. The view model is either built
 * from a folder path or passed in by the caller, and becomes the DataContext once the window has
 * loaded. All edits are saved when the window closes.
 */
using System.Windows;
using eSign.Components.Vms;

namespace eSign.Components
{
    /// <summary>
    /// Interaction logic for SignatureManagerWindow.xaml
    /// </summary>
    public partial class SignatureManagerWindow : Window
    {
        SignaturesVM vm;

        /// <summary>
        /// Edits the user's own appearance folder.
        /// </summary>
        public SignatureManagerWindow()
            : this(Core.Helper.GetSignatureDir())
        {
        }

        public SignatureManagerWindow(string sgnFolder)
        {
            InitializeComponent();
            vm = new SignaturesVM(sgnFolder);
        }

        public SignatureManagerWindow(SignaturesVM dataContext)
        {
            InitializeComponent();
            vm = dataContext;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Window_Closing reads the view model back through DataContext, not through the vm
            // field.
            DataContext = vm;
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((SignaturesVM)DataContext).SaveAll();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Saving happens in Window_Closing, which this call raises.
            Close();
        }
    }
}
