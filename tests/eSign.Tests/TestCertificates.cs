using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;

namespace eSign.Tests
{
    /// <summary>
    /// The tests' certificates, made with BouncyCastle: handed to a signer with their private key,
    /// or put in Mono's CurrentUser stores through a TestStore.
    /// </summary>
    internal static class TestCertificates
    {
        internal static readonly SecureRandom Random = new SecureRandom();

        internal static AsymmetricCipherKeyPair NewKeys()
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(Random, 1024));
            // Mono's key store can lose a private key whose exponent is a byte shorter than the
            // modulus, so such a pair is drawn again.
            AsymmetricCipherKeyPair keys;
            do
                keys = gen.GenerateKeyPair();
            while (((RsaPrivateCrtKeyParameters)keys.Private).Exponent.BitLength <= 1024 - 8);
            return keys;
        }

        /// <summary>
        /// Self-signed (a CA) when issuerCert is null; crlUrl and ocspUrl add a CRL distribution
        /// point and an OCSP responder address.
        /// </summary>
        internal static BcCertificate MakeCert(string subject, DateTime notBefore, DateTime notAfter, AsymmetricCipherKeyPair keys,
            BcCertificate issuerCert = null, AsymmetricKeyParameter issuerKey = null, string crlUrl = null, string ocspUrl = null)
        {
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(new BigInteger(64, Random).Add(BigInteger.One));
            gen.SetSubjectDN(new X509Name(subject));
            gen.SetIssuerDN(issuerCert?.SubjectDN ?? new X509Name(subject));
            gen.SetNotBefore(notBefore);
            gen.SetNotAfter(notAfter);
            gen.SetPublicKey(keys.Public);
            if (issuerCert == null)
                gen.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
            if (crlUrl != null)
            {
                var name = new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, crlUrl));
                gen.AddExtension(X509Extensions.CrlDistributionPoints, false,
                    new CrlDistPoint(new[] { new DistributionPoint(new DistributionPointName(name), null, null) }));
            }
            if (ocspUrl != null)
                gen.AddExtension(X509Extensions.AuthorityInfoAccess, false,
                    new AuthorityInformationAccess(new AccessDescription(AccessDescription.IdADOcsp,
                        new GeneralName(GeneralName.UniformResourceIdentifier, ocspUrl))));
            return gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", issuerKey ?? keys.Private, Random));
        }

        /// <summary>
        /// A self-signed certificate valid from yesterday to tomorrow, with its private key,
        /// through PKCS#12 since Mono has no CertificateRequest.
        /// </summary>
        internal static X509Certificate2 WithPrivateKey(string subject)
        {
            var keys = NewKeys();
            var cert = MakeCert(subject, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), keys);
            var store = new Pkcs12StoreBuilder().Build();
            store.SetKeyEntry("key", new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(cert) });
            using (var pfx = new MemoryStream())
            {
                store.Save(pfx, "pw".ToCharArray(), Random);
                return new X509Certificate2(pfx.ToArray(), "pw", X509KeyStorageFlags.Exportable);
            }
        }
    }

    /// <summary>
    /// Certificates put in Mono's CurrentUser stores, each with its private key where Mono's store
    /// looks for it (a key container named by the hex SHA-256 of the to-be-signed part); all are
    /// removed again on Dispose.
    /// </summary>
    internal sealed class TestStore : IDisposable
    {
        readonly List<(StoreName, X509Certificate2)> _added = new List<(StoreName, X509Certificate2)>();
        readonly List<RSACryptoServiceProvider> _keys = new List<RSACryptoServiceProvider>();

        internal X509Certificate2 Add(StoreName storeName, BcCertificate cert, AsymmetricKeyParameter privateKey)
        {
            if (privateKey != null)
            {
                var container = BitConverter.ToString(SHA256.Create().ComputeHash(cert.GetTbsCertificate())).Replace("-", "");
                var rsa = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container });
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)privateKey));
                // Set after the import: Mono saves the key the provider holds at that moment.
                rsa.PersistKeyInCsp = true;
                _keys.Add(rsa);
            }
            var cert2 = new X509Certificate2(cert.GetEncoded());
            var store = new X509Store(storeName, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert2);
            store.Close();
            _added.Add((storeName, cert2));
            return cert2;
        }

        /// <summary>A self-signed signing certificate valid from yesterday to tomorrow, in My.</summary>
        internal X509Certificate2 AddSigner(string subject)
        {
            var keys = TestCertificates.NewKeys();
            return Add(StoreName.My, TestCertificates.MakeCert(subject, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1), keys), keys.Private);
        }

        public void Dispose()
        {
            foreach (var (name, cert) in _added)
            {
                var store = new X509Store(name, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
            }
            foreach (var rsa in _keys)
            {
                rsa.PersistKeyInCsp = false;
                rsa.Clear();
            }
        }
    }
}
