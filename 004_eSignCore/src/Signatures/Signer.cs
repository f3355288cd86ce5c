/*
 * Abstract base that holds a certificate, input and output file paths and an extra string for
 * subclasses whose Sign returns a bool.
 */
using System.Security.Cryptography.X509Certificates;

namespace eSign.Core.Signatures
{
    public abstract class Signer
    {
        public abstract bool Sign();

        public X509Certificate2 Certificate { get; set; }

        public string InputFile { get; set; }

        public string OutputFile { get; set; }

        public string SignatureAdditional { get; set; }
    }
}
