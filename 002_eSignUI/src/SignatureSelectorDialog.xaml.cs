/*
 * A dialog for choosing one signature appearance. Each constructor builds a SettingsVM together
 * with the known client origins, from either the signature directory, a store or a provider, and
 * binds only its SignatureData part. The caller reads Signature after confirmation. The signature
 * settings are saved whenever the window closes, whether or not the user confirmed.
 */
using static eSign.Core.Log;
using eSign.Core;
using eSign.UI.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace eSign.UI
{
    /// <summary>
    /// Interaction logic for SignatureSelectorDialog.xaml
    /// </summary>
    public partial class SignatureSelectorDialog : Window, IDisposable
    {
        /// <summary>
        /// Kept so that the settings window opened from the link works on this same view model, and
        /// changes made there show in this dialog's list.
        /// </summary>
        public SettingsVM settingsData;

        public SignatureSelectorDialog()
        {
            InitializeComponent();
            var clientOrigins = Core.ClientSettings.ClientSettingsManager.Default.GetSchemas().Select(x => x.Origin);
            settingsData = new SettingsVM(Core.Helper.GetSignatureDir(), clientOrigins);
            DataContext = settingsData.SignatureData;
        }

        public SignatureSelectorDialog(Core.Signatures.SignatureAppearanceStore store)
        {
            InitializeComponent();
            var clientOrigins = Core.ClientSettings.ClientSettingsManager.Default.GetSchemas().Select(x => x.Origin);
            settingsData = new SettingsVM(store, clientOrigins);
            DataContext = settingsData.SignatureData;
        }

        public SignatureSelectorDialog(Core.Signatures.SignatureAppearanceProvider provider)
        {
            InitializeComponent();
            var clientOrigins = Core.ClientSettings.ClientSettingsManager.Default.GetSchemas().Select(x => x.Origin);
            settingsData = new SettingsVM(provider, clientOrigins, true);
            DataContext = settingsData.SignatureData;
        }

        public Components.Vms.SignatureAppearanceVM Signature
        {
            get
            {
                var signatureVms = ((Components.Vms.SignaturesVM)DataContext);
                // A null DataContext gives no selection rather than a NullReferenceException.
                if (signatureVms == null)
                    return null;
                return signatureVms.SelectedItem;
            }
        }

        public void Dispose()
        {
            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a modal window closes it, and closing runs Window_Closing,
            // which saves the settings.
            DialogResult = true;
        }

        private void Underline_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // SignatureManagement makes the settings window open on tab index 1.
            var settingsWnd = new SettingsWindow(settingsData, SettingsSection.SignatureManagement);
            settingsWnd.ShowDialog();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ((Components.Vms.SignaturesVM)DataContext).SaveSettings();
        }
    }
}
