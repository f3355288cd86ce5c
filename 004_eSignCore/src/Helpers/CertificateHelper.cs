/*
 * Lets the user pick a certificate from the current user's store and reads display fields from a
 * certificate. The name, organisation and issuer getters convert the .NET certificate to a
 * BouncyCastle one and read fields from its subject or issuer X.500 name. When one field is
 * missing they fall back to another. GetPrivateKeyCNG returns the private key as RSA or ECDsa,
 * according to the public key's algorithm OID.
 */
using eSign.Core.Signatures;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using static iTextSharp.text.pdf.PdfPkcs7;

namespace eSign.Core.Helpers
{
    public static class CertificateHelper
    {
        public static X509Certificate2 SelectCertificate()
        {

            // With only a location given, the store opened is the current user's My store.
            X509Store store = new X509Store(StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // The Windows selection dialog allows a single pick, and the two text arguments are
            // its title and prompt. Cancelling yields an empty collection, so the method returns
            // null.
            X509CertificateCollection scollection = X509Certificate2UI.SelectFromCollection(store.Certificates, "Chứng chỉ", "Vui lòng chọn chứng chỉ!", X509SelectionFlag.SingleSelection);
            store.Close();
            if (scollection.Count > 0)
            {
                // Returns the first selected entry that is an X509Certificate2, or null if none
                // is.
                foreach (X509Certificate c in scollection)
                {
                    if (c is X509Certificate2)
                    {
                        return c as X509Certificate2;
                    }
                }
            }
            return null;
        }

        public static string GetUserName(X509Certificate2 cert)
        {
            return GetUserName(GetSubjectFields(DotNetUtilities.FromX509Certificate(cert)));
        }
        /// <summary>
        /// Tries the common name first, then the E field. Returns null when neither exists or when
        /// the name itself is null.
        /// </summary>
        public static string GetUserName(X509Name x500name)
        {
            if (x500name == null)
            {
                return null;
            }
            string user = x500name.GetField("CN");
            if (user == null)
            {
                user = x500name.GetField("E");
            }

            return user;
        }
        public static string GetOrgnization(X509Certificate2 cert)
        {
            return GetOrgnization(GetSubjectFields(DotNetUtilities.FromX509Certificate(cert)));
        }
        /// <summary>
        /// Joins unit and organisation as "OU, O" when both exist; otherwise it returns whichever
        /// one exists, or null. Example: OU=Sales and O=Head Office give "Sales, Head Office".
        /// </summary>
        public static string GetOrgnization(X509Name x500name)
        {
            string orgUnit = null;
            string org = null;
            if (x500name != null)
            {
                orgUnit = x500name.GetField("OU");
                org = x500name.GetField("O");
            }
            return orgUnit == null ? org : org == null ? orgUnit : orgUnit + ", " + org;
        }
        /// <summary>
        /// Applies the same OU/O rule as GetOrgnization, but to the issuer's name instead of the
        /// subject's.
        /// </summary>
        public static string GetIssuer(X509Certificate2 cert)
        {
            return GetOrgnization(GetIssuerFields(DotNetUtilities.FromX509Certificate(cert)));
        }
        /// <summary>
        /// A null certificate gives null.
        /// </summary>
        public static string GetEmail(X509Certificate2 cert)
        {
            return cert?.GetNameInfo(X509NameType.EmailName, false);
        }

        /// <summary>
        /// Chooses the key type from the public key algorithm OID; any algorithm other than RSA or
        /// ECDSA throws NotSupportedException. A certificate without an accessible private key gets
        /// null from the platform getters.
        /// </summary>
        public static AsymmetricAlgorithm GetPrivateKeyCNG(this X509Certificate2 cert)
        {
            switch (cert.PublicKey.Oid.Value)
            {
                case Oids.RSA:
                    return cert.GetRSAPrivateKey();
                case Oids.ECDSA:
                    return cert.GetECDsaPrivateKey();
                default:
                    throw new System.NotSupportedException($"Public key algorithm {cert.PublicKey.Oid.FriendlyName} is not supported.");
            }
        }
    }
}
