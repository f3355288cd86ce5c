using System;
using System.Windows;
using System.Windows.Input;
using AlraLia.Signatures;
using AlraLia.ViewModels;
namespace AlraLia
{
    /// <summary>
    /// Interaction logic for SignatureSelectorDialog.xaml
    /// </summary>
    public partial class SignatureSelectorDialog : Window, IDisposable
    {
        public SettingsVM settingsData;

        // Constructors
        public SignatureSelectorDialog(string storeLocation)
        {
            InitializeComponent();
            settingsData = new SettingsVM(storeLocation);
            // The DataContext is the SignaturesVM inside settingsData, not the settings view
            // model, hence the SignaturesVM casts below.
            DataContext = settingsData.SignatureData;
        }
        public SignatureSelectorDialog(SignatureAppearanceStore store)
        {
            InitializeComponent();
            settingsData = new SettingsVM(store);
            DataContext = settingsData.SignatureData;
        }

        /// <summary>
        /// Trả về mẫu chữ ký được chọn
        /// </summary>
        public SignatureAppearance Signature
        {
            get {
                SignaturesVM vm = (SignaturesVM)DataContext;
                // This is null when there is no DataContext, and when nothing is selected,
                // assuming SelectedItem is null then.
                return vm == null ? null : vm.SelectedItem;
            }
        }

        /// <summary>
        /// Triển khai IDisposable.Dispose() --có tác dụng không rõ ràng
        /// </summary>
        public void Dispose()
        {   }

        /// <summary>
        /// Xử lý sự kiện khi click nút Ok
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, so Window_Closing saves after OK
            // too.
            DialogResult = true;
        }

        /// <summary>
        /// Xử lý sự kiện trưởng hợp click vào nhãn "Quản lý các mẫu có sẵn"
        /// </summary>
        private void Underline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Passing the same settingsData lets changes made in the settings window show up in
            // this dialog's list.
            SettingsWindow win = new SettingsWindow(settingsData, SettingsSection.SignatureManagement);
            win.ShowDialog();
        }

        /// <summary>
        /// This also runs when the dialog is closed without OK.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((SignaturesVM)DataContext).SaveSettings();
        }
    }
}
