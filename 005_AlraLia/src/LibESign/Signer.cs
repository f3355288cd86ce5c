/*
 * Base for file signers: callers set the certificate and the input and output paths, then call
 * Sign, which reports the outcome as a SignResult.
 */
#region

using System.Security.Cryptography.X509Certificates;

#endregion

namespace LibESign
{
    public abstract class Signer
    {
        #region Class Variables

        public X509Certificate2 Certificate { get; set; }

        public string InputFile { get; set; }

        public string OutputFile { get; set; }

        public string SignatureAdditional { get; set; }
        #endregion

        #region Methods
        public abstract SignResult Sign();
        #endregion
    }
}
