/*
 * Exercises the PDF, XML and detached-message signers with one self-signed certificate that holds
 * its private key. Each test works in its own temp folder, which the constructor creates and
 * Dispose deletes. Signed PDFs are read back through ReadSignature, which requires exactly one
 * signature that verifies, covers the whole file and carries the test certificate. The remaining
 * tests check the signature algorithm of the XML and CMS outputs and the exceptions for a key-less
 * certificate and an unreachable timestamp server.
 */
using eSign.Core.Signatures;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using TimeStampAuthority;
using Xunit;

namespace eSign.Tests
{
    public class SignerTests : IDisposable
    {
        /// <summary>
        /// Shared by every test and created once, so the costly key generation runs only once per
        /// test run.
        /// </summary>
        internal static readonly X509Certificate2 Cert = TestCertificates.WithPrivateKey("CN=eSign Signer Test");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own GUID-named folder.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "esign-signer-" + Guid.NewGuid().ToString("N"));

        public SignerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so it also removes the inputs and signed outputs.
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void PdfSigner_InvisibleCms_VerifiesAndCoversDocument()
        {
            var output = Path.Combine(_dir, "signed.pdf");
            var signer = new PDFSigner
            {
                Certificate = Cert,
                InputFile = CreatePdf(),
                OutputFile = output,
                CryptoStandard = SignatureStandard.Pkcs7,
                SignData = new SignatureData { Reason = "Approve", Location = "Hanoi" }
            };

            Assert.True(signer.Sign());

            var (fields, name) = ReadSignature(output);
            // GetFieldPositions returns the page followed by llx, lly, urx and ury; an invisible
            // signature gives page 1 and an empty rectangle.
            Assert.Equal(new[] { 1f, 0f, 0f, 0f, 0f }, fields.GetFieldPositions(name));
            Assert.Equal("Approve", fields.VerifySignature(name).Reason);
        }

        [Fact]
        public void PdfSigner_VisibleCadesWithTimestamp_OnPage1()
        {
            using (var tsa = new TsaServer(0))
            using (var image = new Bitmap(40, 20))
            {
                tsa.Start();
                var output = Path.Combine(_dir, "signed.pdf");
                var signer = new PDFSigner
                {
                    Certificate = Cert,
                    InputFile = CreatePdf(),
                    OutputFile = output,
                    CryptoStandard = SignatureStandard.Cades,
                    UseTimeStamp = true,
                    TSAServer = tsa.Url,
                    Signature = new eSign.Core.Signatures.Signature
                    {
                        Image = image,
                        Fields = { new SignatureField { Type = SignatureFieldType.Name, Caption = "Ký bởi: " } }
                    },
                    SignaturePlacement = new SignaturePlacement { X = 50, Y = 60 },
                    SignData = new SignatureData { SignedBy = "Nguyễn Văn A" }
                };

                Assert.True(signer.Sign());

                // The expected box works out to x 50..200 and y 732..782, a 150 by 50 rectangle
                // whose top edge lies 60 points below the top of the A4 page.
                var (fields, name) = ReadSignature(output);
                // Page 1; a Near/Near placement counts Y from the top of the 842-point page.
                Assert.Equal(new[] { 1f, 50f, 842f - 60f - 50f, 200f, 842f - 60f }, fields.GetFieldPositions(name));
                // A token is present only if the timestamp server's reply was embedded in the CMS
                // signature.
                Assert.NotNull(fields.VerifySignature(name).TimeStampToken);
            }
        }

        [Fact]
        public void PdfSigner_CertificateWithoutPrivateKey_ThrowsAndWritesNothing()
        {
            var output = Path.Combine(_dir, "signed.pdf");
            var signer = new PDFSigner
            {
                Certificate = new X509Certificate2(Cert.RawData),
                InputFile = CreatePdf(),
                OutputFile = output
            };

            Assert.Throws<InvalidCertificateException>(() => signer.Sign());
            // Signing fails before anything is written, so no partial output file is left behind.
            Assert.False(File.Exists(output));
        }

        [Fact]
        public void PdfSigner_UnreachableTsa_ThrowsTimeStampRequestException()
        {
            var signer = new PDFSigner
            {
                Certificate = Cert,
                InputFile = CreatePdf(),
                OutputFile = Path.Combine(_dir, "signed.pdf"),
                UseTimeStamp = true,
                TSAServer = "http://127.0.0.1:1/"
            };

            Assert.Throws<TimeStampRequestException>(() => signer.Sign());
        }

        [Fact]
        public void XmlSigner_EnvelopedSignature_Verifies()
        {
            var input = Path.Combine(_dir, "in.xml");
            var output = Path.Combine(_dir, "out.xml");
            File.WriteAllText(input, "<invoice><total>100</total></invoice>");

            Assert.True(new XmlSigner { Certificate = Cert, InputFile = input, OutputFile = output }.Sign());

            // Whitespace is preserved so the document is canonicalized exactly as it was signed;
            // reformatting it would change the reference digest.
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(output);
            var signedXml = new SignedXml(document);
            signedXml.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
            Assert.Equal(SignedXml.XmlDsigRSASHA256Url, signedXml.SignatureMethod);
            // The true argument verifies only the signature, without building a chain for the
            // self-signed certificate.
            Assert.True(signedXml.CheckSignature(Cert, true));
        }

        [Fact]
        public void MessageSigner_DetachedDerLocalTime_Verifies()
        {
            var data = Encoding.UTF8.GetBytes("message body");
            var input = Path.Combine(_dir, "msg.txt");
            var output = Path.Combine(_dir, "msg.p7s");
            File.WriteAllBytes(input, data);

            var signer = new MessageSigner(true)
            {
                Certificate = Cert,
                InputFile = input,
                // A bare file name goes to the current folder.
                OutputFile = "msg.p7s",
                SigningTimeType = SigningTimeType.Local,
                Format = CryptoMessageFormat.DER
            };
            // The current directory is process-wide, so it is switched to the test folder only
            // around Sign and restored in finally, even if Sign throws.
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = _dir;
            try
            {
                Assert.True(signer.Sign());
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            // The signature is detached, so the original bytes are supplied as content and Decode
            // checks against data held outside the .p7s file.
            var cms = new SignedCms(new System.Security.Cryptography.Pkcs.ContentInfo(data), true);
            cms.Decode(File.ReadAllBytes(output));
            // Again checks the signature only, skipping chain validation.
            cms.CheckSignature(true);
            Assert.Equal(Oids.SHA256, cms.SignerInfos[0].DigestAlgorithm.Value);
        }

        (AcroFields fields, string name) ReadSignature(string file)
        {
            // Single throws if the file holds no signature or more than one.
            var fields = new PdfReader(file).AcroFields;
            var name = fields.GetSignatureNames().Single();
            Assert.True(fields.SignatureCoversWholeDocument(name));
            var pkcs7 = fields.VerifySignature(name);
            Assert.True(pkcs7.Verify());
            // Compares DER encodings, so the signer must embed exactly the test certificate.
            Assert.Equal(Cert.RawData, pkcs7.SigningCertificate.GetEncoded());
            return (fields, name);
        }

        string CreatePdf()
        {
            var file = Path.Combine(_dir, "in.pdf");
            // FileMode.Create overwrites any earlier in.pdf, giving a fresh one-page A4 document
            // on every call.
            using (var stream = new FileStream(file, FileMode.Create))
            {
                var document = new Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Contract"));
                // Closing the document finishes the PDF before the using block disposes the
                // stream.
                document.Close();
            }
            return file;
        }
    }
}
