/*
 * Exercises certificate listing, revocation checking and name reading in DigitalCertificate and
 * CertificateHelper, using certificates that BouncyCastle builds at run time. One test CA is
 * shared by the whole class. Each test instance gets its own TestStore and its own HttpListener on
 * a free loopback port. A test sets _handler to choose what the server returns for a path, and the
 * CRL and OCSP URLs passed to MakeCert point back at that server. The constructor starts the
 * listener and its thread before any test runs. Dispose empties the store and closes the listener,
 * which makes Serve's blocking call throw and so ends its loop.
 */
using eSign.Core.Certificates;
using eSign.Core.Helpers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;
using BcCertificate = Org.BouncyCastle.X509.X509Certificate;
using CertificateStatus = eSign.Core.Certificates.CertificateStatus;
using static eSign.Tests.TestCertificates;

namespace eSign.Tests
{
    /// <summary>
    /// Certificates made with BouncyCastle are put in Mono's CurrentUser stores and removed again in
    /// Dispose. CRLs and OCSP answers come from a local HTTP server on 127.0.0.1.
    /// </summary>
    public class CertificateTests : IDisposable
    {
        /// <summary>
        /// Static, so every test instance and every issued certificate chains to the same CA key
        /// pair.
        /// </summary>
        static readonly AsymmetricCipherKeyPair CaKeys = NewKeys();
        /// <summary>
        /// Valid from a day back to 30 days ahead, so the CA is in date whenever the tests run.
        /// </summary>
        static readonly BcCertificate CaCert = MakeCert("CN=eSign Test CA, O=Test Org", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(30), CaKeys);

        readonly TestStore _store = new TestStore();
        readonly HttpListener _server = new HttpListener();
        readonly string _baseUrl;
        /// <summary>
        /// Until a test replaces it, every path gets null and so a 404.
        /// </summary>
        Func<HttpListenerRequest, byte[]> _handler = req => null;

        public CertificateTests()
        {
            // Binding to port 0 lets the OS pick a free port. Stopping the probe releases it so
            // the HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash, and CRL and OCSP URLs are built by
            // appending a path to this.
            _baseUrl = "http://127.0.0.1:" + port + "/";
            _server.Prefixes.Add(_baseUrl);
            _server.Start();
            // A background thread does not keep the test process alive once the tests finish.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _store.Dispose();
            _server.Close();
        }

        /// <summary>
        /// Handles one request at a time on its own thread.
        /// </summary>
        void Serve()
        {
            try
            {
                while (true)
                {
                    // Blocks until a request arrives. After Close it throws, and the empty catch
                    // below ends the thread.
                    var ctx = _server.GetContext();
                    // _handler is read afresh for each request, so a handler a test sets after
                    // construction applies to every later request.
                    var body = _handler(ctx.Request);
                    // A null body means not found. Verify_CrlNotReachable_Unknown depends on this.
                    if (body == null)
                        ctx.Response.StatusCode = 404;
                    else
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Compares by thumbprint, because the listed objects are not the same instances the test
        /// added.
        /// </summary>
        static bool Lists(X509Certificate2Collection certs, X509Certificate2 cert)
        {
            return certs.Cast<X509Certificate2>().Any(x => x.Thumbprint == cert.Thumbprint);
        }

        /// <summary>
        /// Builds a CRL issued under the CA's subject and signed with the CA's private key, listing
        /// each given certificate's serial as revoked for key compromise. With no arguments it
        /// revokes nothing.
        /// </summary>
        byte[] Crl(params BcCertificate[] revoked)
        {
            var gen = new X509V2CrlGenerator();
            gen.SetIssuerDN(CaCert.SubjectDN);
            // thisUpdate an hour back and nextUpdate a day ahead keep the CRL current at check
            // time.
            gen.SetThisUpdate(DateTime.UtcNow.AddHours(-1));
            gen.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            foreach (var cert in revoked)
                gen.AddCrlEntry(cert.SerialNumber, DateTime.UtcNow.AddHours(-1), CrlReason.KeyCompromise);
            return gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", CaKeys.Private, TestCertificates.Random)).GetEncoded();
        }

        /// <summary>
        /// Answers each OCSP request with the given status, signed with signerKey.
        /// </summary>
        static byte[] OcspAnswer(HttpListenerRequest request, Org.BouncyCastle.Ocsp.CertificateStatus status, AsymmetricCipherKeyPair signerKey)
        {
            // The POST body is the DER-encoded OCSP request, read in full before it is parsed.
            byte[] data;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                data = ms.ToArray();
            }
            // The responder ID is derived from signerKey's public key.
            var gen = new BasicOcspRespGenerator(signerKey.Public);
            // Each requested CertID is echoed back with the same status, so the client can match
            // its certificate.
            foreach (var req in new OcspReq(data).GetRequestList())
                gen.AddResponse(req.GetCertID(), status, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddDays(1), null);
            // No responder certificates are attached, so the answer carries only a signature made
            // with signerKey.
            var basic = gen.Generate(new Asn1SignatureFactory("SHA256WithRSA", signerKey.Private, TestCertificates.Random), null, DateTime.UtcNow);
            // Successful only says the responder answered. The per-certificate status lies inside
            // the basic response.
            return new OCSPRespGenerator().Generate(OCSPRespGenerator.Successful, basic).GetEncoded();
        }

        [Fact]
        public void GetCertificates_ValidOnly_ListsTheValidSigningCertificateOnly()
        {
            var keys = NewKeys();
            var valid = _store.Add(StoreName.My, MakeCert("CN=Valid Signer, O=Test Org", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private), keys.Private);
            var expired = _store.Add(StoreName.My, MakeCert("CN=Expired Signer", DateTime.UtcNow.AddDays(-20), DateTime.UtcNow.AddDays(-10), keys), keys.Private);

            // Arguments: only currently valid certificates, no issuer filter, include the third
            // category as tested below.
            var certs = DigitalCertificate.GetCertificates(true, null, true);

            Assert.True(Lists(certs, valid));
            Assert.False(Lists(certs, expired));
            var listed = certs.Cast<X509Certificate2>().First(x => x.Thumbprint == valid.Thumbprint);
            // Subject and issuer names come back as their CN values.
            Assert.Equal("Valid Signer", DigitalCertificate.GetSubjectName(listed));
            Assert.Equal("eSign Test CA", DigitalCertificate.GetIssuerName(listed));
            Assert.Equal(valid.NotAfter, listed.NotAfter);
            // With the validity filter off and an empty issuer filter, the expired certificate is
            // listed.
            Assert.True(Lists(DigitalCertificate.GetCertificates(false, "", true), expired));
        }

        [Fact]
        public void GetCertificates_IssuerFilter_KeepsCertificatesWhoseIssuerContainsIt()
        {
            var keys = NewKeys();
            var issued = _store.Add(StoreName.My, MakeCert("CN=Issued Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private), keys.Private);
            var other = _store.Add(StoreName.My, MakeCert("CN=Other Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys), keys.Private);

            // The filter is lower case while the CA's CN is "eSign Test CA", so the match ignores
            // case and only needs the issuer to contain the text.
            var certs = DigitalCertificate.GetCertificates(false, "esign test ca", true);

            Assert.True(Lists(certs, issued));
            Assert.False(Lists(certs, other));
        }

        [Fact]
        public void GetCertificates_LeavesOutCertificatesWithoutKey_AndLocalKeysUnlessShowLocal()
        {
            var keys = NewKeys();
            var local = _store.Add(StoreName.My, MakeCert("CN=Local Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys), keys.Private);
            // Added with a null private key, so it must stay out even with the third argument
            // true.
            var keyless = _store.Add(StoreName.My, MakeCert("CN=Keyless", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys), null);

            // The local certificate is self-issued with its key. Passing false for the third
            // argument leaves it out.
            Assert.False(Lists(DigitalCertificate.GetCertificates(false, null, false), local));
            Assert.False(Lists(DigitalCertificate.GetCertificates(false, null, true), keyless));
        }

        [Fact]
        public void Verify_ExpiredCertificate_IsExpired()
        {
            var keys = NewKeys();
            // This certificate has no CRL URL, yet the result is Expired: the out-of-date window
            // alone decides.
            var cert = new X509Certificate2(MakeCert("CN=Expired Signer", DateTime.UtcNow.AddDays(-20), DateTime.UtcNow.AddDays(-10), keys, CaCert, CaKeys.Private).GetEncoded());

            Assert.Equal(CertificateStatus.Expired, DigitalCertificate.VerifyDigitalCertificate(cert, VerificationType.CRL));
        }

        [Fact]
        public void Verify_Crl_ValidAndRevokedCertificates()
        {
            var keys = NewKeys();
            // Both certificates carry the CRL at /ca.crl. Only the second is listed in it.
            var good = MakeCert("CN=Good Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private, _baseUrl + "ca.crl");
            var revoked = MakeCert("CN=Revoked Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private, _baseUrl + "ca.crl");
            var crl = Crl(revoked);
            // The CRL is built once and served only at /ca.crl.
            _handler = req => req.Url.AbsolutePath == "/ca.crl" ? crl : null;

            Assert.Equal(CertificateStatus.Valid, DigitalCertificate.VerifyDigitalCertificate(new X509Certificate2(good.GetEncoded()), VerificationType.CRL));
            Assert.Equal(CertificateStatus.Revoked, DigitalCertificate.VerifyDigitalCertificate(new X509Certificate2(revoked.GetEncoded()), VerificationType.CRL));
        }

        [Fact]
        public void Verify_CrlNotReachable_Unknown()
        {
            var keys = NewKeys();
            // missing.crl is not served, so the 404 makes the status Unknown rather than Valid.
            var cert = MakeCert("CN=Good Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private, _baseUrl + "missing.crl");

            Assert.Equal(CertificateStatus.Unknown, DigitalCertificate.VerifyDigitalCertificate(new X509Certificate2(cert.GetEncoded()), VerificationType.CRL));
        }

        [Fact]
        public void Verify_Ocsp_RevokedAnswerSignedByIssuer_IsRevoked()
        {
            // The CA goes into the CurrentUser intermediate store, where the check can find the
            // issuer whose key signed the OCSP answer.
            _store.Add(StoreName.CertificateAuthority, CaCert, null);
            var keys = NewKeys();
            // Carries both a CRL URL and an OCSP URL. The handler serves only /ocsp, so the
            // Revoked result can come only from OCSP.
            var cert = MakeCert("CN=Ocsp Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private, _baseUrl + "ca.crl", _baseUrl + "ocsp");
            _handler = req => req.Url.AbsolutePath == "/ocsp" ? OcspAnswer(req, new RevokedStatus(DateTime.UtcNow.AddHours(-1), CrlReason.KeyCompromise), CaKeys) : null;

            Assert.Equal(CertificateStatus.Revoked, DigitalCertificate.VerifyDigitalCertificate(new X509Certificate2(cert.GetEncoded()), VerificationType.OCSP));
            // Without the CRL fallback, a failed OCSP check is no pass either.
            Assert.False(new eSign.Core.Signatures.CertificateManager(new X509Certificate2(cert.GetEncoded())).Validate(false));
        }

        [Fact]
        public void Verify_Ocsp_AnswerNotSignedByIssuer_FallsBackToCrl()
        {
            _store.Add(StoreName.CertificateAuthority, CaCert, null);
            var keys = NewKeys();
            // Same layout as above, but this time every path other than /ocsp serves a CRL that
            // revokes this certificate.
            var cert = MakeCert("CN=Ocsp Signer", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private, _baseUrl + "ca.crl", _baseUrl + "ocsp");
            var stranger = NewKeys();
            // The OCSP answer says Good but is signed by an unrelated key. A Revoked result
            // therefore shows that the answer was rejected and the CRL was used.
            _handler = req => req.Url.AbsolutePath == "/ocsp" ? OcspAnswer(req, Org.BouncyCastle.Ocsp.CertificateStatus.Good, stranger) : Crl(cert);

            Assert.Equal(CertificateStatus.Revoked, DigitalCertificate.VerifyDigitalCertificate(new X509Certificate2(cert.GetEncoded()), VerificationType.OCSP));
        }

        [Fact]
        public void CertificateHelper_ReadsNamesFromSubjectAndIssuer()
        {
            var keys = NewKeys();
            // The subject has E, OU and O but no CN.
            var cert = new X509Certificate2(MakeCert("E=signer@example.com, OU=Sales, O=Acme", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(10), keys, CaCert, CaKeys.Private).GetEncoded());

            // With no CN, the user name comes out as the E value.
            Assert.Equal("signer@example.com", CertificateHelper.GetUserName(cert));
            // OU and O are joined with ", " in subject order.
            Assert.Equal("Sales, Acme", CertificateHelper.GetOrgnization(cert));
            Assert.Equal("signer@example.com", CertificateHelper.GetEmail(cert));
            // GetIssuer gives the CA's O value, whereas GetIssuerName above gave its CN.
            Assert.Equal("Test Org", CertificateHelper.GetIssuer(cert));
        }
    }
}
