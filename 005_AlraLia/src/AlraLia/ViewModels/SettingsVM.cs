/*
 * Presents the signature settings for editing. Most properties read and write straight through to
 * the shared Settings object, so an edit lands there at once. The signature appearances sit in a
 * SignaturesVM, built either from a folder or from an existing store. StartWithOS is the
 * exception: it is read from Win32Helper when the object is built and is only written back when
 * Save runs. Save then persists the signature data and finally Settings.
 */
using LibESign;
using LibESign.Certificates;
using AlraLia.Signatures;

namespace AlraLia.ViewModels
{
    /// <summary>
    /// Signature settings view model class
    /// </summary>
    public class SettingsVM
    {
        /// <summary>
        /// Loads the signature data from the given folder. Both constructors end with init, so
        /// StartWithOS holds the current startup state.
        /// </summary>
        public SettingsVM(string SignatureFolder)
        {
            SignatureData = new SignaturesVM(SignatureFolder);
            init();
        }

        public SettingsVM(SignatureAppearanceStore snStore)
        {
            SignatureData = new SignaturesVM(snStore);
            init();
        }

        /// <summary>
        /// Takes one snapshot of the startup state. Later changes to StartWithOS stay in this
        /// object until Save passes them to Win32Helper.
        /// </summary>
        private void init()
        {
            StartWithOS = Win32Helper.IsStartupEnabled();
        }

        //all signature data
        public SignaturesVM SignatureData { get; private set; }

        public bool StartWithOS { get; set; }

        // e-signature/PKI standard
        public SignatureStandard SignatureStandard
        {
            // Reads and writes Settings directly, so a new value is seen by every other Settings
            // reader at once, but it is stored only when Settings.Save runs.
            get { return Settings.SignatureStandard; }
            set { Settings.SignatureStandard = value; }
        }

        // Signature/digest hash algorithm
        public HashAlgorithm SignatureHashAlgorithm
        {
            get { return Settings.SignatureHashAlgorithm; }
            set { Settings.SignatureHashAlgorithm = value; }
        }

        /// <summary>
        /// Check if certificate valid for signing (private key, valid dates, time server, revoked, validation path)
        /// </summary>
        public bool CheckCertificate
        {
            get { return Settings.CheckCertificate; }
            set { Settings.CheckCertificate = value; }
        }

        public bool ShowValidCert
        {
            get { return Settings.ShowValidCert; }
            set { Settings.ShowValidCert = value; }
        }

        public bool ShowLocalCert
        {
            get { return Settings.ShowLocalCert; }
            set { Settings.ShowLocalCert = value; }
        }

        public string CertIssuer
        {
            get { return Settings.CertIssuer; }
            set { Settings.CertIssuer = value; }
        }

        /// <summary> CA chain validation verification setup </summary>
        public VerificationType CertificateVerificationType 
        { 
            get 
            { 
                return Settings.CertificateVerificationType; 
            }
            set
            {
                Settings.CertificateVerificationType = value;
            }

        }

        /// <summary>
        /// Static, unlike the other properties, so it can be used without a SettingsVM instance; it
        /// reads and writes the same Settings value.
        /// </summary>
        public static bool InsertTimestamp
        {
            get
            {
                return Settings.InsertTimestamp; 
            }
            set
            {
                Settings.InsertTimestamp = value;
            }
        }

        /// <summary>Time Stamping Authority (TSA) hashing algorithm</summary>
        public HashAlgorithm TimestampingHashAlgorithm { get => Settings.TimestampingHashAlgorithm; set => Settings.TimestampingHashAlgorithm = value; }

        public string TSAServer { get => Settings.TSAServer; set => Settings.TSAServer = value; }
        public string TSAUser { get => Settings.TSAUser; set => Settings.TSAUser = value; }
        public string TSAPassword { get => Settings.TSAPassword; set => Settings.TSAPassword = value; }

        public bool ConvertWordToPdf { get => Settings.ConvertWordToPdf; set => Settings.ConvertWordToPdf = value; }
        public bool ConvertExcelToPdf { get => Settings.ConvertExcelToPdf; set => Settings.ConvertExcelToPdf = value; }

        /// <summary>
        /// save all modified changes
        /// </summary>
        public void Save()
        {
            // Passes the flag whether or not it was edited since init captured it.
            Win32Helper.EnableStartup(StartWithOS);     //update with registry it there were any changes

            //signatures data update
            SignatureData.SaveAll();

            // Settings is saved last, after the startup flag and the signature data.
            Settings.Save();
        }
    }
}
