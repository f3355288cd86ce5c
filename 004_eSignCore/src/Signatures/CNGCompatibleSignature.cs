/*
 * Adapts a certificate's private key to iText's IExternalSignature, so a PDF signer can ask for
 * the hash name, the key algorithm name and the raw signature bytes. The constructor checks that a
 * private key exists and fetches it through CertificateHelper.GetPrivateKeyCNG. It also fixes the
 * key algorithm name once, from the certificate's public key OID. Sign then branches on that
 * stored name and hashes the message itself with the configured hash.
 */
using iTextSharp.text.pdf.security;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using eSign.Core.Helpers;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;
namespace eSign.Core.Signatures
{
    public class CNGCompatibleSignature : IExternalSignature
    {
        private readonly string _hashAlgorithm;
        private readonly X509Certificate2 _certificate;
        private readonly AsymmetricAlgorithm _privateKey;
        private readonly string _encryptionAlgorithm;

        /// <summary>
        /// Throws ArgumentException when the certificate has no private key and
        /// CryptographicException when the key cannot be obtained. hashAlgorithm is not checked
        /// here, so an unsupported name only fails later, in Sign.
        /// </summary>
        public CNGCompatibleSignature(X509Certificate2 certificate, string hashAlgorithm)
        {
            if (!certificate.HasPrivateKey)
            {
                throw new ArgumentException("Certificate does not have a private key.");
            }

            _certificate = certificate;
            _hashAlgorithm = hashAlgorithm;

            _privateKey = CertificateHelper.GetPrivateKeyCNG(certificate);
            if (_privateKey == null)
            {
                throw new CryptographicException("Cannot access private key (CNG/CAPI incompatible).");
            }

            // The algorithm follows the certificate's public key.
            _encryptionAlgorithm = DetermineEncryptionAlgorithm();
        }

        /// <summary>
        /// Any other OID throws NotSupportedException, so the constructor fails for that
        /// certificate.
        /// </summary>
        private string DetermineEncryptionAlgorithm()
        {
            PublicKey publicKey = _certificate.PublicKey;
            string oid = publicKey.Oid.Value;

            // RSA: 1.2.840.113549.1.1.x
            if (oid.StartsWith(Oids.RsaSignAlgPrefix))
            {
                return "RSA";
            }
            // ECDSA: 1.2.840.10045.2.1 (id-ecPublicKey) or 1.2.840.10045.4.x
            else if (oid.StartsWith(Oids.EcdsaSignAlgPrefix) || oid == Oids.ECDSA)
            {
                return "ECDSA";
            }
            else
            {
                throw new NotSupportedException(
                    $"Key algorithm {publicKey.Oid.FriendlyName} (OID: {oid}) is not supported.");
            }
        }

        public string GetHashAlgorithm()
        {
            return _hashAlgorithm;
        }

        public string GetEncryptionAlgorithm()
        {
            return _encryptionAlgorithm;
        }

        public byte[] Sign(byte[] message)
        {
            // The name goes through DigestUtils.GetHashAlgorithmName, so "SHA-256" and "sha256"
            // both map to SHA256, and unknown names throw NotSupportedException.
            HashAlgorithmName hashAlg = DigestUtils.GetHashAlgorithmName(_hashAlgorithm);
            if (_encryptionAlgorithm == "RSA")
            {
                RSA rsa = _privateKey as RSA;
                if (rsa == null)
                    throw new CryptographicException("Private key is not RSA.");

                // SignData hashes message itself, so callers pass the bytes to be signed, not a
                // precomputed digest. PKCS#1 v1.5 padding is used.
                return rsa.SignData(message, hashAlg, RSASignaturePadding.Pkcs1);
            }
            else if (_encryptionAlgorithm == "ECDSA")
            {
                ECDsa ecdsa = _privateKey as ECDsa;
                if (ecdsa == null)
                    throw new CryptographicException("Private key is not ECDSA.");

                // SignData gives r and s side by side; CMS carries them as a DER SEQUENCE of two INTEGERs.
                byte[] rs = ecdsa.SignData(message, hashAlg);
                // Example: a P-256 key gives 64 bytes, so half is 32, r is bytes 0–31 and s is
                // bytes 32–63. Sign 1 makes BigInteger read each half as unsigned, so a leading
                // high bit does not make it negative.
                int half = rs.Length / 2;
                return new DerSequence(new DerInteger(new BigInteger(1, rs, 0, half)), new DerInteger(new BigInteger(1, rs, half, half))).GetDerEncoded();
            }
            else
            {
                throw new NotSupportedException($"Encryption algorithm {_encryptionAlgorithm} is not supported.");
            }
        }

    }
}
