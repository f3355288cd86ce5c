/*
 * The settings window keeps its edits in a SettingsVM and saves them when it closes. The
 * parameterless constructors build their own view model, and the others take one from the caller.
 * Every close goes through Window_Closing, which saves unless _closed is already set. A password
 * box cannot be data-bound, so it is copied to and from the view model by hand.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace eSign.UI
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private SettingsSection _section;
        /// <summary>
        /// True once closing needs no further save: after a successful save in Window_Closing, or
        /// after Cancel.
        /// </summary>
        private bool _closed;

        public SettingsWindow()
        {
            var clientOrigins = Core.ClientSettings.ClientSettingsManager.Default.GetSchemas().Select(x => x.Origin);
            DataContext = new ViewModels.SettingsVM(Core.Helper.GetSignatureDir(), clientOrigins);

            InitializeComponent();

            // Pasword is hosted in a PasswordBox and cannot be easily data-bound. 
            // Because of that, do initialization work in code for this to be two-way
            pwdBox.Password = ((ViewModels.SettingsVM)DataContext).TSAPassword;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so tabControl exists before the
        /// SettingSection setter selects a tab.
        /// </summary>
        public SettingsWindow(SettingsSection section)
            : this()
        {
            SettingSection = section;
        }

        public SettingsWindow(ViewModels.SettingsVM vm)
        {
            InitializeComponent();
            DataContext = vm;
            if (vm != null)
            {
                pwdBox.Password = vm.TSAPassword;
            }
        }

        public SettingsWindow(ViewModels.SettingsVM vm, SettingsSection section)
            : this(vm)
        {
            SettingSection = section;
        }

        public SettingsSection SettingSection
        {
            get
            {
                return _section;
            }
            set
            {
                _section = value;

                // Only two sections change the tab: placement selects index 2 and management
                // selects index 1. Any other value keeps the tab chosen in the XAML.
                switch (_section)
                {
                    case SettingsSection.SignaturePlacement:
                        tabControl.SelectedIndex = 2;
                        break;
                    case SettingsSection.SignatureManagement:
                        tabControl.SelectedIndex = 1;
                        break;
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The edits are discarded: the closing handler does not save them.
            _closed = true;
            Close();
        }

        /// <summary>
        /// DialogResult can only be set on a window opened with ShowDialog, and a modeless window
        /// throws here. The exception is swallowed so that Close still runs, and Window_Closing
        /// then saves because _closed is still false.
        /// </summary>
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = true;
            }
            catch {
            }
            Close();
        }

        /// <summary>
        /// A successful save here leaves _closed false, so the closing handler saves once more.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ((ViewModels.SettingsVM)DataContext).Save();
            }
            catch
            {
                // Close below runs the closing handler, which saves again and offers a retry.
            }

            try
            {
                DialogResult = true;
            }
            catch
            { 
            }
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Set after a successful save, so a later close does not save again, or by Cancel.
            if (_closed)
                return;

            // A text box binding normally updates on lost focus, and clicking a button may not
            // move focus, so the pending text is pushed into the view model before saving.
            ForceDataValidation();

            bool retry;

            // Repeats only while the user answers Yes. No leaves e.Cancel false, so the window
            // closes without saving. Cancel sets e.Cancel, which keeps the window open with the
            // edits.
            do
            {
                retry = false;

                try
                {
                    ((ViewModels.SettingsVM)DataContext).Save();
                    _closed = true;
                }
                catch (Exception ex)
                {
                    Core.Log.Logger.Error("Error saving settings. \n" + ex.StackTrace);

                    var result = MessageBox.Show("Có lỗi xảy ra khi lưu cấu hình. \nThử lại?",
                        "Lỗi lưu cấu hình",
                        MessageBoxButton.YesNoCancel);

                    switch (result)
                    {
                        case MessageBoxResult.Yes:
                            retry = true;
                            break;

                        case MessageBoxResult.Cancel:

                            e.Cancel = true;
                            break;
                    }
                }
            } while (retry);
        }

        /**
         * Check and force validation if any text box(es) are used to edit configurations
         * On-screen buttons are used
         */
        static void ForceDataValidation()
        {
            // Only a focused, enabled, editable text box with a Text binding is flushed; every
            // other focused element is left alone.
            if (Keyboard.FocusedElement is TextBox)
            {
                var tb = (TextBox)Keyboard.FocusedElement;
                var expr = tb.GetBindingExpression(TextBox.TextProperty);

                if (expr != null && !tb.IsReadOnly && tb.IsEnabled)
                {
                    expr.UpdateSource();
                }
            }
        }

        private void Underline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Helpers.OpenLink("http://vendor.example");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tblVer.Text = "Version: " + Core.Helper.GetAppVersion().ToString();
        }

        /// <summary>
        /// Copies each password change back to TSAPassword, which completes the manual two-way sync
        /// started in the constructors.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((ViewModels.SettingsVM)DataContext).TSAPassword = pwdBox.Password;
        }
    }
}
