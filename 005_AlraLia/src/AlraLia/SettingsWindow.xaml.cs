using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using AlraLia.ViewModels;

namespace AlraLia
{
    /// <summary>
    /// Interaction logic for SettingsWindow.xaml
    /// </summary>
    public partial class SettingsWindow : Window
    {
        private SettingsSection _section;
        private bool _cancelled;

        public SettingsWindow(string signStoreFolder)
        {
            DataContext = new SettingsVM(signStoreFolder);
            InitializeComponent();
            // PasswordBox.Password cannot be data-bound, so the password is copied in here by
            // hand. PasswordChanged copies it back.
            pwdBox.Password = ((SettingsVM)DataContext).TSAPassword;
        }

        public SettingsWindow(string signStoreFolder, SettingsSection section)
            : this(signStoreFolder)
        {
            SettingSection = section;
        }

        public SettingsWindow(SettingsVM vm)
        {
            // Here DataContext is set after InitializeComponent. The other constructor sets it
            // before.
            InitializeComponent();
            DataContext = vm;
            // With a null view model the password box stays empty.
            if (vm != null) { pwdBox.Password = vm.TSAPassword; }
        }

        public SettingsWindow(SettingsVM vm, SettingsSection section)
            : this(vm)
        {
            SettingSection = section;
        }
        
        /// <summary>
        /// Thiết lập thông tin hiển thị lên trước
        /// </summary>
        public SettingsSection SettingSection
        {
            get { return _section; }
            set
            {
                _section = value;
                // General has no case, so the current tab selection is left as it is.
                switch (value)
                {
                    case SettingsSection.SignatureManagement:
                        // Index 1 is the "Signatures" tab. The inner index 1 is "Placement".
                        tabControl.SelectedIndex = 1;
                        break;
                    case SettingsSection.SignaturePlacement:
                        tabControl.SelectedIndex = 1;
                        tabSignature.SelectedIndex = 1;
                        break;
                }
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The edits are discarded: the closing handler does not save them.
            _cancelled = true;
            Close();
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult throws when the window was not opened with ShowDialog. The
            // catch lets Close run in both cases.
            try { DialogResult = true; }
            catch { }
            Close();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            ((SettingsVM)DataContext).Save();
            try { DialogResult = true; }
            catch { }
            Close();
        }

        /// <summary>
        /// Every close path but Cancel saves, including the window's own close button. A window
        /// without a view model has nothing to save.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_cancelled || DataContext == null)
                return;
            ((SettingsVM)DataContext).Save();
        }
        
        void Underline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Helper.OpenLink("http://www.vendor.example");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            tblVer.Text = "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((SettingsVM)DataContext).TSAPassword = pwdBox.Password;
        }
    }
}
