// Stand-in for an outside RFC 3161 time-stamp authority (TSA) server, written for eSign's tests and runs.
// Serves time-stamp requests over HTTP on 127.0.0.1 with BouncyCastle's TSP generators, signing with a
// self-signed TSA certificate made at start. Not a production TSA.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

namespace TimeStampAuthority
{
    public class TsaServer : IDisposable
    {
        private const string QueryContentType = "application/timestamp-query";
        private const string ReplyContentType = "application/timestamp-reply";
        // A private-arc policy OID; the request names none, so the token carries this one.
        private const string PolicyOid = "1.3.6.1.4.1.99999.1.1";

        private readonly int _port;
        private HttpListener _listener;
        private Thread _thread;
        private TimeStampResponseGenerator _responseGenerator;
        private long _serial;

        public TsaServer(int port)
        {
            _port = port;
        }

        public string Url { get; private set; }

        public X509Certificate Certificate { get; private set; }

        public void Start()
        {
            var random = new SecureRandom();
            var keyGen = new RsaKeyPairGenerator();
            keyGen.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keys = keyGen.GenerateKeyPair();

            var name = new X509Name("CN=eSign Test TSA, O=eSign Test");
            var certGen = new X509V3CertificateGenerator();
            certGen.SetSerialNumber(BigInteger.ValueOf(DateTime.UtcNow.Ticks));
            certGen.SetIssuerDN(name);
            certGen.SetSubjectDN(name);
            certGen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certGen.SetPublicKey(keys.Public);
            certGen.AddExtension(X509Extensions.ExtendedKeyUsage, true, new ExtendedKeyUsage(KeyPurposeID.id_kp_timeStamping));
            Certificate = certGen.Generate(new Asn1SignatureFactory("SHA256WithRSA", keys.Private, random));

            var tokenGenerator = new TimeStampTokenGenerator(keys.Private, Certificate, TspAlgorithms.Sha256, PolicyOid);
            tokenGenerator.SetCertificates(CollectionUtilities.CreateStore(new[] { Certificate }));
            _responseGenerator = new TimeStampResponseGenerator(tokenGenerator, TspAlgorithms.Allowed);

            int port = _port;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";

            _listener = new HttpListener();
            _listener.Prefixes.Add(Url);
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true, Name = "TsaServer" };
            _thread.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                try
                {
                    Handle(context);
                }
                catch (Exception)
                {
                    try
                    {
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string contentType = request.ContentType ?? "";
            if (request.HttpMethod != "POST" || !contentType.StartsWith(QueryContentType, StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 400;
                response.Close();
                return;
            }

            byte[] body;
            using (var ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }

            TimeStampRequest tsq;
            try
            {
                tsq = new TimeStampRequest(body);
            }
            catch (Exception)
            {
                response.StatusCode = 400;
                response.Close();
                return;
            }

            TimeStampResponse tsr;
            lock (_responseGenerator)
            {
                tsr = _responseGenerator.Generate(tsq, BigInteger.ValueOf(Interlocked.Increment(ref _serial)), DateTime.UtcNow);
            }
            byte[] reply = tsr.GetEncoded();
            response.StatusCode = 200;
            response.ContentType = ReplyContentType;
            response.ContentLength64 = reply.Length;
            response.OutputStream.Write(reply, 0, reply.Length);
            response.Close();
        }

        public void Dispose()
        {
            if (_listener != null)
            {
                try
                {
                    _listener.Stop();
                    _listener.Close();
                }
                catch (Exception)
                {
                }
                _listener = null;
            }
        }
    }
}
