/*
 * Finds a certificate by thumbprint in the current user's personal (My) store and closes the store
 * on every path, including early return and exceptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using eSign.Core;

namespace eSign.Server.Services
{
    public class CertService
    {
        public X509Certificate2? FindX509Cert(string thumbprint)
        {
            X509Store? store = null;
            try
            {
                try
                {
                    store = new X509Store(
                        StoreName.My,
                        StoreLocation.CurrentUser);
                    // OpenExistingOnly makes this fail rather than create the store; the catch
                    // below turns that or any other opening error into one CryptographicException.
                    store.Open(OpenFlags.OpenExistingOnly);
                }
                catch
                {
                    throw new CryptographicException("Signing certificates store cannot be opened.");
                }
                foreach (var cert in store.Certificates)
                {
                    // Exact ordinal string comparison, so a thumbprint with different letter case
                    // or spacing matches nothing and null is returned.
                    if (cert.Thumbprint == thumbprint)
                    {
                        return cert;
                    }
                }
                return null;
            }
            finally
            {
                store?.Close();
            }
        }
    }
}
