/*
 * Backs the settings view, where most properties read and write straight through to the shared
 * Settings object. Each constructor builds the SignaturesVM from a different source (a folder, a
 * store or a provider) and then calls Init, which creates the two commands and checks whether a
 * "ws" instance is already running. One command starts the "ws" process when integration is
 * enabled. The other opens a per-origin client settings dialog and saves its result. Save writes
 * the signature appearances first and then Settings.
 */
using eSign.Components;
using eSign.Components.Vms;
using eSign.Conversion;

using eSign.Core;
using eSign.Core.Certificates;
using eSign.Core.ClientSettings;
using eSign.Core.Signatures;
using eSign.Core.Helpers;

using System.Collections.Generic;

namespace eSign.UI.ViewModels
{
    public class SettingsVM : ViewModelBase
    {
        /// <summary>
        /// Set once in Init from the running-instance check. Within this class it changes
        /// afterwards only through the IsWsServerRunning setter.
        /// </summary>
        private bool _isServerRunning;
        public SettingsVM(string signatureFolder, IEnumerable<string> knownOrigins)
        {
            SignatureData = new SignaturesVM(signatureFolder);
            KnownOrigins = knownOrigins;
            Init();
        }

        public SettingsVM(SignatureAppearanceStore snStore, IEnumerable<string> knownOrigins)
        {
            SignatureData = new SignaturesVM(snStore);
            KnownOrigins = knownOrigins;
            Init();
        }

        public SettingsVM(SignatureAppearanceProvider provider, IEnumerable<string> knownOrigins, bool loadBuiltIn = false)
        {
            SignatureData = new SignaturesVM(provider, loadBuiltIn);
            KnownOrigins = knownOrigins;
            Init();
        }

        /// <summary>
        /// Must run after SignatureData is assigned in each constructor, so the commands and the
        /// server flag exist before the object is used.
        /// </summary>
        private void Init()
        {
            this.StartWsServerCommand = new Command(this.StartWsServer, true);
            this.ClientSettingCommand = new Command(this.ClientSetting, true);
            _isServerRunning = SingleGlobalInstance.HasInstanceRunning("ws");
        }

        public SignaturesVM SignatureData { get; private set; }

        /// <summary>
        /// From here through ReducePdfQualityThreshold the setters write to Settings without
        /// raising PropertyChanged. Only the conversion properties and IsWsServerRunning notify.
        /// </summary>
        public bool AutoUpdateEnabled
        {
            get => Settings.AutoUpdateEnabled; 
            set => Settings.AutoUpdateEnabled = value;
        }

        public bool WsIntegrationEnabled
        {
            get => Settings.WsIntegrationEnabled;
            set => Settings.WsIntegrationEnabled = value;
        }

        public bool WsStartupEnabled
        {
            get => Settings.WsStartupEnabled;
            set => Settings.WsStartupEnabled = value;
        }

        public SignatureStandard SignatureStandard
        {
            get => Settings.SignatureStandard;
            set => Settings.SignatureStandard = value;
        }

        public bool CheckCertificate
        {
            get => Settings.CheckCertificate;
            set => Settings.CheckCertificate = value;
        }

        public bool ShowValidCert 
        { 
            get => Settings.ShowValidCert; 
            set => Settings.ShowValidCert = value; 
        }

        public bool ShowLocalCert
        {
            get => Settings.ShowLocalCert;
            set => Settings.ShowLocalCert = value;
        }

        public bool FilterByCertIssuer
        {
            get => Settings.FilterByCertIssuer;
            set => Settings.FilterByCertIssuer = value;
        }

        public string CertIssuer
        {
            get => Settings.CertIssuer;
            set => Settings.CertIssuer = value;
        }

        public VerificationType CertificateVerificationType
        {
            get => Settings.CertificateVerificationType;
            set => Settings.CertificateVerificationType = value;
        }
        
        public bool InsertTimestamp { 
            get => Settings.InsertTimestamp; 
            set => Settings.InsertTimestamp = value; 
        }
        
        public HashAlgorithm TimestampingHashAlgorithm { 
            get => Settings.TimestampingHashAlgorithm; 
            set => Settings.TimestampingHashAlgorithm = value; 
        }

        public string TSAServer 
        { 
            get => Settings.TSAServer; 
            set => Settings.TSAServer = value; 
        }

        public string TSAUser 
        {
            get => Settings.TSAUser;
            set => Settings.TSAUser = value;
        }

        public string TSAPassword 
        {
            get => Settings.TSAPassword;
            set => Settings.TSAPassword = value;
        }

        public bool ReducePdfRenderingQuality { 
            get => Settings.ReducePdfRenderingQuality; 
            set => Settings.ReducePdfRenderingQuality = value;
        }

        public int ReducePdfQualityThreshold { 
            get => Settings.ReducePdfQualityThreshold;
            set => Settings.ReducePdfQualityThreshold = value;
        }

        /// <summary>
        /// Notifies on every set, even when the value is unchanged, unlike IsWsServerRunning.
        /// </summary>
        public bool ConvertWordToPdf
        {
            get => Settings.ConvertWordToPdf;
            set
            {
                Settings.ConvertWordToPdf = value;
                base.NotifyPropertyChanged(nameof(ConvertWordToPdf));
            }
        }

        public bool ConvertExcelToPdf
        {
            get => Settings.ConvertExcelToPdf;
            set
            {
                Settings.ConvertExcelToPdf = value;
                base.NotifyPropertyChanged(nameof(ConvertExcelToPdf));
            }
        }

        public ConversionTooling ConversionTool
        {
            get => Settings.ConversionTool;
            set
            {
                Settings.ConversionTool = value;
                base.NotifyPropertyChanged(nameof(ConversionTool));
            }
        }

        public MsoConverterTool MsoConverterTool
        {
            get => Settings.MsoConverterTool;
            set
            {
                Settings.MsoConverterTool = value;
                base.NotifyPropertyChanged(nameof(MsoConverterTool));
            }
        }

        public bool IsWsServerRunning
        {
            get => _isServerRunning; 
            set
            {
                // Raises the change only when the value actually differs.
                if (value != _isServerRunning)
                {
                    _isServerRunning = value;
                    this.NotifyPropertyChanged(nameof(IsWsServerRunning));
                }
            }
        }

        public IEnumerable<string> KnownOrigins { get; set; }


        /* -----------------  COMMANDS ---------------------- */
        public Command StartWsServerCommand { get; private set; }
        public Command ClientSettingCommand { get; private set; }


        /* -----------------  COMMAND HANDLERS ---------------------- */
        private void StartWsServer()
        {
            // Does nothing when integration is disabled. IsWsServerRunning is not updated here
            // after starting the process.
            if (this.WsIntegrationEnabled)
            {
                Helper.StartAppProcess("ws");
            }
        }

        private void ClientSetting(object param)
        {
            // A null or non-string parameter is ignored. The pattern match binds the string to
            // origin.
            if (!(param is string origin))
            {
                return;
            }

            var clientSettingsManager = ClientSettingsManager.Default;
            var schema = clientSettingsManager.GetSchema(origin);
            // An origin with no schema has no settings dialog, so the command returns without
            // feedback.
            if(schema == null)
            {
                return;
            }

            var settings = clientSettingsManager.GetSettings(origin);
            var sigData = this.SignatureData.Items;
            // The dialog receives the origin's current settings together with the signature
            // appearance items.
            var window = new ClientSettingsWindow(schema, settings, sigData, false);
            // ShowDialog returns a nullable bool, so only an explicit true saves. A false or null
            // result discards the edits.
            if(window.ShowDialog() == true)
            {
                var result = window.Result;
                // Saves under the schema's Origin rather than the parameter string.
                clientSettingsManager.SaveSettings(schema.Origin, result);
            }
        }

        /// <summary>
        /// Saves the signature data before the general settings.
        /// </summary>
        public void Save()
        {
            this.SignatureData.SaveAll();
            Settings.Save();
        }
    }
}
