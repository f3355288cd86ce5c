/*
 * Drives the stdio host in-process. Each test frames a batch of JSON requests with 4-byte lengths
 * and redirects descriptors 0 and 1 to pipes. It runs Program.Run until the input ends, then
 * splits the framed replies and checks their success flags, data and error types. Exchange must
 * restore the descriptors before it joins its helper threads, and tests in the stdio collection
 * never run at the same time.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Xunit;

namespace eSign.Tests
{
    /// <summary>
    /// Descriptors 0 and 1 belong to the whole process, so two tests swapping them at once would
    /// mix their streams; disabling parallelization prevents this.
    /// </summary>
    [CollectionDefinition("stdio", DisableParallelization = true)]
    public class StdioCollection { }

    /// <summary>
    /// Framed requests go through eSign.Stdio.Program.Run, which opens the process's standard input
    /// and output itself; while it runs, file descriptors 0 and 1 are swapped for pipes (Linux/Mono).
    /// </summary>
    [Collection("stdio")]
    public class StdioTests
    {
        [Fact]
        public void Default_HostInfoAndLicense()
        {
            // One request has no controller and another has an empty one; both are answered. An
            // empty license is accepted, while a malformed token is refused with a Format error.
            var r = Exchange(
                new { action = "getHostInfo" },
                new { controller = "", action = "setLicense", data = new[] { "" } },
                new { action = "setLicense", data = new[] { "not a token!" } });

            Assert.True((bool)r[0]["success"]);
            Assert.Equal("2.0", (string)r[0]["data"]["protocolVersion"]);
            Assert.True((bool)r[1]["success"]);
            AssertError(r[2], "Format");
        }

        [Fact]
        public void File_PingEchoesLongVietnameseText_AndUnknownIds()
        {
            // Repeated 3000 times, the text passes 64 KiB of UTF-8, more than a Linux pipe buffer
            // holds, so the request and the reply must both be streamed in pieces.
            var text = string.Concat(Enumerable.Repeat("Chữ ký số tiếng Việt: ắằẳẵặ ", 3000));
            Assert.True(Encoding.UTF8.GetByteCount(text) > 64 * 1024);

            var r = Exchange(
                new { controller = "file", action = "ping", data = new[] { text } },
                new { controller = "file", action = "getInfo", data = new[] { "none" } },
                new { controller = "file", action = "getSHA1", data = new[] { "none" } },
                new { controller = "file", action = "delete", data = new[] { "none" } });

            // The reply puts a prefix before the echoed text, so only the ending is compared.
            Assert.EndsWith(": " + text, (string)r[0]["data"]);
            // For an unknown id, getInfo succeeds with null data and delete succeeds, while
            // getSHA1 fails.
            Assert.True((bool)r[1]["success"]);
            Assert.Null(r[1]["data"]);
            Assert.False((bool)r[2]["success"]);
            Assert.True((bool)r[3]["success"]);
        }

        [Fact]
        public void Conversion_ChecksOnUnknownFile_AnswerFileNotFound()
        {
            // Each check is sent the unknown id "none" and must answer FileNotFound.
            var actions = new[] { "isPDF", "isXml", "isOfficeDocument", "isLegacyOfficeDocument", "isOOXMLOfficeDocument", "canConvertToPdf" };

            // The cast to object lets the anonymous requests fill the params object array.
            var r = Exchange(actions.Select(a => (object)new { controller = "conversion", action = a, data = new[] { "none" } }).ToArray());

            Assert.All(r, x => AssertError(x, "FileNotFound"));
        }

        [Fact]
        public void ClientSettings_NotAppliedWithoutOrigin()
        {
            var r = Exchange(new { controller = "clientsettings", action = "isSettingsApplied", data = new[] { "1.0" } });

            Assert.True((bool)r[0]["success"]);
            // With no origin given, settings for version 1.0 count as not applied.
            Assert.False((bool)r[0]["data"]);
        }

        [Fact]
        public void Certs_And_Signature_UseStoreCertificate()
        {
            // TestStore puts the certificate and its key into the CurrentUser My store and removes
            // both on Dispose.
            using (var store = new TestStore())
            {
                var cert = store.AddSigner("CN=eSign Stdio Test " + Guid.NewGuid().ToString("N"));
                var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("văn bản"));
                var r = Exchange(
                    new { controller = "certs", action = "getCertificates", data = new object[] { "device", "", true } },
                    new { controller = "certs", action = "getHashAlgorithmOid", data = new[] { cert.Thumbprint } },
                    new { controller = "signature", action = "signHash", data = new[] { Convert.ToBase64String(hash), cert.Thumbprint } },
                    new { controller = "signature", action = "signHash", data = new[] { "not base64!", cert.Thumbprint } },
                    new { controller = "signature", action = "signMessage", data = new object[] { "none", new { certThumbprint = cert.Thumbprint } } },
                    new { controller = "certs", action = "getHashAlgorithmOid", data = new[] { "00112233445566778899AABBCCDDEEFF00112233" } });

                Assert.Contains(r[0]["data"], x => (string)x["thumbprint"] == cert.Thumbprint);
                // This is the OID of SHA-256, the digest chosen for the test certificate.
                Assert.Equal("2.16.840.1.101.3.4.2.1", (string)r[1]["data"]);
                var signature = Convert.FromBase64String((string)r[2]["data"]["signature"]);
                // signHash returns a raw PKCS#1 v1.5 RSA signature over the supplied digest, so
                // the certificate's public key verifies it directly.
                Assert.True(cert.GetRSAPublicKey().VerifyHash(hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                AssertError(r[3], "Format");
                AssertError(r[4], "FileNotFound");
                // A thumbprint that is not in the store makes the lookup fail.
                Assert.False((bool)r[5]["success"]);
            }
        }

        [Fact]
        public void UnknownControllerOrAction_AndBadRequest_AnswerErrors()
        {
            var r = Exchange(
                new { controller = "nosuch", action = "ping" },
                new { controller = "file", action = "nosuch" },
                "[1, 2]");

            AssertError(r[0], "BadRequest", "Unknown controller");
            AssertError(r[1], "BadRequest", "Unknown action");
            AssertError(r[2], "BadRequest");
        }

        static void AssertError(JToken reply, string type, string message = null)
        {
            Assert.False((bool)reply["success"]);
            Assert.Equal(type, (string)reply["error"]["type"]);
            if (message != null)
                Assert.Equal(message, (string)reply["error"]["message"]);
        }

        /// <summary>
        /// Writes each request (a string as it is, anything else as JSON) with its 4-byte length,
        /// runs the stdio loop until the input ends and returns the framed replies in order.
        /// </summary>
        static List<JObject> Exchange(params object[] requests)
        {
            // All frames are built in memory first; the writer thread then streams them into the
            // pipe.
            var input = new MemoryStream();
            foreach (var req in requests)
            {
                var body = Encoding.UTF8.GetBytes(req as string ?? JsonConvert.SerializeObject(req));
                // BitConverter writes the length in machine byte order, the same order the replies
                // are decoded with below.
                input.Write(BitConverter.GetBytes(body.Length), 0, 4);
                input.Write(body, 0, body.Length);
            }

            int[] inPipe = new int[2], outPipe = new int[2];
            Assert.Equal(0, pipe(inPipe));
            Assert.Equal(0, pipe(outPipe));
            // The real descriptors are duplicated first so they can be put back afterwards.
            int savedIn = dup(0), savedOut = dup(1);
            // After dup2, descriptor 0 is the pipe's read end and descriptor 1 its write end, so
            // the original pipe descriptors are closed at once and only 0 and 1 hold them.
            dup2(inPipe[0], 0);
            close(inPipe[0]);
            dup2(outPipe[1], 1);
            close(outPipe[1]);

            // The pipes hold less than one long request, so writing and reading run beside the loop.
            // Mono's FileStream refuses raw descriptors, so the test's pipe ends use read and write.
            var writer = new Thread(() =>
            {
                var data = input.ToArray();
                // Writes go in chunks of at most 4096 bytes and advance by the count actually
                // written; a zero or negative return stops the loop.
                for (int pos = 0; pos < data.Length;)
                {
                    var part = data.Skip(pos).Take(4096).ToArray();
                    var n = (int)write(inPipe[1], part, (IntPtr)part.Length);
                    if (n <= 0)
                        break;
                    pos += n;
                }
                // Closing the write end is what makes the stdio loop see the end of its input and
                // return.
                close(inPipe[1]);
            });
            var output = new MemoryStream();
            var reader = new Thread(() =>
            {
                var buffer = new byte[4096];
                int n;
                // Reading continues until end of file, which comes only when no write end of the
                // output pipe remains open.
                while ((n = (int)read(outPipe[0], buffer, (IntPtr)buffer.Length)) > 0)
                    output.Write(buffer, 0, n);
                close(outPipe[0]);
            });
            writer.Start();
            reader.Start();
            try
            {
                // Runs on the calling thread and blocks until the input is exhausted.
                eSign.Stdio.Program.Run("stdio", new string[0]);
            }
            finally
            {
                // Restoring descriptor 1 closes the last write end of the output pipe, so the
                // reader sees end of file; joining before this step would block forever.
                dup2(savedIn, 0);
                dup2(savedOut, 1);
                close(savedIn);
                close(savedOut);
                writer.Join();
                reader.Join();
            }

            var replies = new List<JObject>();
            var bytes = output.ToArray();
            for (int pos = 0; pos < bytes.Length;)
            {
                // Each reply is a 4-byte length followed by that many bytes of UTF-8 JSON.
                var len = BitConverter.ToInt32(bytes, pos);
                replies.Add(JObject.Parse(Encoding.UTF8.GetString(bytes, pos + 4, len)));
                pos += 4 + len;
            }
            // The host must answer every request exactly once, with errors included.
            Assert.Equal(requests.Length, replies.Count);
            return replies;
        }

        /// <summary>
        /// Plain libc calls; read and write take and return size_t and ssize_t, which map to
        /// IntPtr.
        /// </summary>
        [DllImport("libc")] static extern int pipe(int[] fds);
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int close(int fd);
        [DllImport("libc")] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc")] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
    }
}
