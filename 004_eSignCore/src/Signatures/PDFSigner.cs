using eSign.Core.Helpers;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Security;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Cryptography;

namespace eSign.Core.Signatures
{
    /// <summary>
    /// Signs a PDF with a detached CMS or CAdES signature, visible when SignaturePlacement is set.
    /// </summary>
    public class PDFSigner : Signer
    {
        public string AppName { get; set; }

        public SignatureOptions SignatureOptions { get; set; }

        public SignatureStandard CryptoStandard { get; set; }

        public bool UseTimeStamp { get; set; }

        public string TSAServer { get; set; }
        public string TSAUserName { get; set; }
        public string TSAPassword { get; set; }

        /// <summary>
        /// Kept for the callers' settings; the timestamp client always requests a SHA-1 imprint.
        /// </summary>
        public HashAlgorithm TimestampingHashAlgorithm { get; set; }

        /// <summary>
        /// The appearance drawn in a visible signature.
        /// </summary>
        public Signature Signature { get; set; }

        /// <summary>
        /// Where the visible signature goes; null signs invisibly.
        /// </summary>
        public SignaturePlacement SignaturePlacement { get; set; }

        public SignatureData SignData { get; set; }

        public override bool Sign()
        {
            // Checked before the input is read, so nothing is written for a certificate that
            // cannot sign.
            if (!Certificate.HasPrivateKey)
            {
                throw new InvalidCertificateException("Certificate does not have a private key.");
            }

            // A caller that gives no SignData gets the signer's details from the certificate, as
            // the signing window fills them when a certificate is chosen.
            SignData ??= new SignatureData
            {
                SignedTime = DateTime.Now,
                SignedBy = CertificateHelper.GetUserName(Certificate),
                Email = CertificateHelper.GetEmail(Certificate),
                Orgnization = CertificateHelper.GetOrgnization(Certificate)
            };

            try
            {
                var reader = new PdfReader(File.ReadAllBytes(InputFile));
                using (var output = new MemoryStream())
                {
                    // Append mode keeps earlier signatures valid.
                    var stamper = PdfStamper.CreateSignature(reader, output, '\0', null, true);
                    var appearance = stamper.SignatureAppearance;
                    appearance.Reason = SignData?.Reason;
                    appearance.Location = SignData?.Location;
                    appearance.SignatureCreator = AppName;
                    appearance.Acro6Layers = true;

                    if (SignaturePlacement != null)
                    {
                        var page = SignaturePlacement.GetActualPageIndex(reader.NumberOfPages);
                        var pageSize = reader.GetPageSizeWithRotation(page);
                        var corner = SignaturePlacement.GetCoordinates(pageSize.Width, pageSize.Height);
                        var rect = new iTextSharp.text.Rectangle(corner.X, corner.Y,
                            corner.X + SignaturePlacement.Width, corner.Y + SignaturePlacement.Height);
                        appearance.SetVisibleSignature(rect, page, null);
                        DrawAppearance(appearance.GetLayer(2), rect.Width, rect.Height);
                    }

                    var signature = new CNGCompatibleSignature(Certificate, DigestAlgorithms.Sha256);
                    var chain = new[] { DotNetUtilities.FromX509Certificate(Certificate) };
                    var tsaClient = UseTimeStamp ? new TsaClientBouncyCastle(TSAServer, TSAUserName, TSAPassword) : null;
                    var standard = CryptoStandard == SignatureStandard.Cades ? iTextSharp.text.pdf.security.CryptoStandard.Cades : iTextSharp.text.pdf.security.CryptoStandard.Cms;

                    // Closes the stamper and writes the signed document to output.
                    MakeSignature.SignDetached(appearance, signature, chain, null, null, tsaClient, 0, standard);

                    File.WriteAllBytes(OutputFile, output.ToArray());
                }
            }
            catch (CryptographicException ex) when (ex.Message.Contains("The operation was canceled by the user"))
            {
                throw new OperationCanceledException("The operation was canceled by the user.", ex);
            }
            catch (WebException ex) when (ex.StackTrace.Contains("TsaClientBouncyCastle.GetTsaResponse"))
            {
                throw new TimeStampRequestException("Error request TSA server", ex);
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("Invalid TSA"))
            {
                throw new TSAConfigException("Invalid TSA configuration", ex);
            }

            return true;
        }

        /// <summary>
        /// Lays out image and text with SignatureRenderer at 72 dpi, so its pixels are PDF points,
        /// then draws them in the layer, whose origin is the bottom-left corner.
        /// </summary>
        private void DrawAppearance(PdfTemplate layer, float width, float height)
        {
            SignatureRenderer.MeasureSignature(Signature, SignData, SignatureOptions, width, height,
                out RectangleF rectImg, out RectangleF rectTxt);
            var mode = Signature != null && rectImg.Width > 0 ? Signature.RenderingMode : SignatureRenderingMode.Description;

            if (mode != SignatureRenderingMode.Description && Signature.Image != null)
            {
                var image = iTextSharp.text.Image.GetInstance(Imaging.getImageData(Signature.Image));
                layer.AddImage(image, rectImg.Width, 0, 0, rectImg.Height, rectImg.Left, height - rectImg.Bottom);
            }

            var text = SignatureRenderer.GetSignatureText(Signature, SignData);
            if (mode != SignatureRenderingMode.Graphics && !string.IsNullOrEmpty(text))
            {
                var fontFamily = SignatureOptions?.FontFamily ?? Signature?.FontFamily;
                var fontStyle = SignatureOptions?.FontStyle ?? Signature?.FontStyle ?? FontStyle.Regular;
                var textColor = SignatureOptions?.TextColor ?? Signature?.TextColor ?? 0;
                float fontSize;
                using (var measureFont = SignatureRenderer.GetFont(Signature, SignatureOptions))
                {
                    fontSize = measureFont.Size;
                }

                var font = new iTextSharp.text.Font(PdfFontFactory.CreateEmbeddedFont(fontFamily), fontSize, (int)fontStyle,
                    new BaseColor((textColor >> 16) & 0xFF, (textColor >> 8) & 0xFF, textColor & 0xFF));
                var column = new ColumnText(layer);
                // The column runs from the measured text top down to the box bottom, so a line
                // the PDF font sets wider than System.Drawing measured is not dropped.
                column.SetSimpleColumn(new Phrase(text, font), rectTxt.Left, 0, width, height - rectTxt.Top,
                    fontSize, SignatureRenderer.PdfTextAlign(Signature, SignatureOptions));
                column.Go();
            }
        }
    }
}
