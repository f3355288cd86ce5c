/*
 * Integration tests that run eSign.exe in ws mode as a separate mono process and drive it over a
 * WebSocket, with a local TSA server and a settings.ini placed in a private XDG data directory.
 * The class fixture is shared by every test: it starts the TSA, writes the settings, launches the
 * host and polls until a connection opens. Each test opens its own client, whose incoming messages
 * queue up in arrival order. Requests are JSON carrying controller, action and data. File
 * transfers send a JSON push or pull message, then a 4-byte length, then binary frames.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Text;
using eSign.Core.Signatures;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using TimeStampAuthority;
using System.Threading;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

namespace eSign.Tests
{
    /// <summary>
    /// Runs the built eSign.exe in "ws" mode under mono (needs DISPLAY for the tray, e.g. run the
    /// tests under xvfb-run -a), with its own settings.ini, for the whole class.
    /// </summary>
    public class WsHostFixture : IDisposable
    {
        public const string Url = "ws://127.0.0.1:21521";
        public readonly string DataHome = Path.Combine(TestEnvironment.Root, "ws-data");
        public readonly Process Host;
        public readonly TsaServer Tsa = new TsaServer(0);

        public WsHostFixture()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "the ws host's tray needs DISPLAY: run the tests under xvfb-run -a");
            // The host finds this directory because StartWs sets XDG_DATA_HOME to DataHome.
            var settingsDir = Path.Combine(DataHome, "DaldaZa", "eSign", "v2");
            Directory.CreateDirectory(settingsDir);
            // The TSA must be started before the settings are written, because its Url goes into
            // them.
            Tsa.Start();
            File.WriteAllText(Path.Combine(settingsDir, "settings.ini"), "ws-integration-enabled:True\nauto-update-enabled:False\n"
                + "tsa-server:" + Tsa.Url + "\ntimestamping-hash-algorithm:1\n");

            Host = StartWs();
            // Polls every 500 ms for up to 60 seconds. Checking HasExited on each pass makes a
            // crashed host fail the fixture at once instead of at the deadline.
            var deadline = DateTime.Now.AddSeconds(60);
            while (true)
            {
                Assert.False(Host.HasExited, "eSign.exe ws ended before it served");
                using (var client = new WebSocket(Url))
                {
                    client.Connect();
                    if (client.ReadyState == WebSocketState.Open)
                        break;
                }
                Assert.True(DateTime.Now < deadline, "eSign.exe ws did not listen on " + Url);
                Thread.Sleep(500);
            }
        }

        public Process StartWs()
        {
            // The exe path is quoted so a base directory with spaces stays a single argument.
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "eSign.exe") + "\" ws --no-alert")
            {
                UseShellExecute = false,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            };
            // MONO_IOMAP=all makes mono resolve file paths case-insensitively.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["XDG_DATA_HOME"] = DataHome;
            return Process.Start(psi);
        }

        public void Dispose()
        {
            if (!Host.HasExited)
                Host.Kill();
            // Waits for the host to be gone before the TSA it uses is stopped.
            Host.WaitForExit();
            Tsa.Dispose();
        }
    }

    public class WsHostTests : IClassFixture<WsHostFixture>, IDisposable
    {
        private readonly WsHostFixture host;
        private readonly WebSocket client = new WebSocket(WsHostFixture.Url) { Origin = "http://localhost" };
        private readonly BlockingCollection<MessageEventArgs> received = new BlockingCollection<MessageEventArgs>();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh connection and an
        /// empty queue.
        /// </summary>
        public WsHostTests(WsHostFixture host)
        {
            this.host = host;
            // The handler is attached before Connect, so no early message is missed.
            client.OnMessage += (s, e) => received.Add(e);
            client.Connect();
        }

        public void Dispose()
        {
            client.Close();
        }

        private void Request(string controller, string action, params object[] data)
        {
            // For example, Request("file", "getSHA1", id) sends
            // {"controller":"file","action":"getSHA1","data":[id]}.
            client.Send(new JObject { ["controller"] = controller, ["action"] = action, ["data"] = JArray.FromObject(data) }.ToString());
        }

        private MessageEventArgs Next()
        {
            // BlockingCollection defaults to a FIFO queue, so answers are taken in the order they
            // arrived. Each wait is capped at 30 seconds.
            Assert.True(received.TryTake(out var e, 30000), "no answer from the ws host");
            return e;
        }

        private JToken Answer()
        {
            var e = Next();
            Assert.True(e.IsText);
            var answer = JObject.Parse(e.Data);
            // The raw answer becomes the failure message, so a host error is shown in full.
            Assert.True((bool)answer["success"], e.Data);
            return answer["data"];
        }

        private void SendPush(byte[] content, int frameSize = 16384)
        {
            Request("file", "push", new { name = "upload.bin", type = "application/octet-stream" });
            // The length goes first as a raw 4-byte frame. With 200 KiB of content and the default
            // frame size, 204800 bytes become 12 frames of 16384 bytes and one final frame of
            // 8192.
            client.Send(BitConverter.GetBytes((uint)content.Length));
            for (int offset = 0; offset < content.Length; offset += frameSize)
                client.Send(content.Skip(offset).Take(frameSize).ToArray());
        }

        private static string Sha1(byte[] content)
        {
            // Produces 40 uppercase hex characters, the form the host's getSHA1 answer is compared
            // against.
            using (var sha1 = SHA1.Create())
                return string.Concat(sha1.ComputeHash(content).Select(b => b.ToString("X2")));
        }

        private static byte[] Content(int seed)
        {
            var content = new byte[200 * 1024];
            // A fixed seed gives each test its own content that is the same on every run.
            new Random(seed).NextBytes(content);
            return content;
        }

        [Fact]
        public void PushedFileHashesAndPullsBackWhole()
        {
            var content = Content(1);
            SendPush(content);
            var id = (string)Answer();

            Request("file", "getSHA1", id);
            Assert.Equal(Sha1(content), (string)Answer());

            Assert.Equal(content, Pull(id));
        }

        private byte[] Pull(string id)
        {
            Request("file", "pull", id);
            // The pull answer echoes the id. Next comes a length frame, then binary frames that
            // are appended until that length is reached.
            Assert.Equal(id, (string)Answer()["id"]);
            var length = BitConverter.ToUInt32(Next().RawData, 0);
            var pulled = new MemoryStream();
            while (pulled.Length < length)
            {
                var e = Next();
                Assert.True(e.IsBinary);
                pulled.Write(e.RawData, 0, e.RawData.Length);
            }
            return pulled.ToArray();
        }

        /// <summary>
        /// An attached PEM message with a trusted signing time: the TSA's token
        /// (id-aa-signatureTimeStampToken) covers the signature value, hashed as settings.ini's
        /// timestamping-hash-algorithm (1, SHA-256) says.
        /// </summary>
        [Fact]
        public void SignMessageTimestampsWithTheHashFromSettings()
        {
            using (var store = new TestStore())
            {
                var cert = store.AddSigner("CN=eSign Ws Test " + Guid.NewGuid().ToString("N"));
                var content = Content(3);
                SendPush(content);
                var id = (string)Answer();

                // With detached=false the pushed content is embedded in the CMS. The answer names
                // the result file by fileId.
                Request("signature", "signMessage", id, new { certThumbprint = cert.Thumbprint, detached = false, signingTime = SigningTimeType.Trusted, format = CryptoMessageFormat.PEM });
                var pem = Encoding.ASCII.GetString(Pull((string)Answer()["fileId"]));
                Assert.StartsWith("-----BEGIN CMS-----", pem);
                var cms = new SignedCms();
                // Only the armor lines are removed. Convert.FromBase64String skips the line breaks
                // that remain.
                cms.Decode(Convert.FromBase64String(pem.Replace("-----BEGIN CMS-----", "").Replace("-----END CMS-----", "")));
                // Passing true verifies only the signature value and does not build a certificate
                // chain.
                cms.CheckSignature(true);
                Assert.Equal(content, cms.ContentInfo.Content);

                var signer = cms.SignerInfos[0];
                // Single fails if the timestamp attribute is missing or appears more than once.
                var attribute = signer.UnsignedAttributes.Cast<CryptographicAttributeObject>().Single(a => a.Oid.Value == "1.2.840.113549.1.9.16.2.14");
                var token = new TimeStampToken(new CmsSignedData(attribute.Values[0].RawData));
                token.Validate(host.Tsa.Certificate);
                using (var sha256 = SHA256.Create())
                    Assert.Equal(sha256.ComputeHash(signer.GetSignature()), token.TimeStampInfo.GetMessageImprintDigest());
            }
        }

        // A push answered while the next one is being sent must not end that one's binary stream.
        [Fact]
        public void PushesSentBackToBackArriveWhole()
        {
            var content = Content(2);
            // A frame size equal to the content length makes each push one JSON message, one
            // length frame and one 200 KiB frame. All four pushes are sent before any answer is
            // read.
            for (int i = 0; i < 4; i++)
                SendPush(content, content.Length);
            var ids = Enumerable.Range(0, 4).Select(i => (string)Answer()).ToList();

            foreach (var id in ids)
            {
                Request("file", "getSHA1", id);
                Assert.Equal(Sha1(content), (string)Answer());
            }
        }

        [Fact]
        public void BadRequestAnswersAnErrorAndTheConnectionGoesOn()
        {
            client.Send("not json");
            // Text that is not JSON is still answered, with success false.
            Assert.False((bool)JObject.Parse(Next().Data)["success"]);

            Request("file", "ping", "still there");
            // The ping answer ends with the echoed data.
            Assert.EndsWith("still there", (string)Answer());
        }

        [Fact]
        public void SecondHostExitsAtOnce()
        {
            // The second process uses the same DataHome and settings. It must exit with code 0
            // within 30 seconds while the first host keeps running.
            using (var second = host.StartWs())
            {
                Assert.True(second.WaitForExit(30000), "a second eSign.exe ws kept running");
                Assert.Equal(0, second.ExitCode);
            }
            Assert.False(host.Host.HasExited);
        }
    }
}
