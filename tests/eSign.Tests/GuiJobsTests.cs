using eSign.Core;
using eSign.Core.Pdf;
using eSign.Core.Signatures;
using eSign.Server.Dtos;
using eSign.Server.Signatures;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using PdfAnnotation = eSign.Core.Pdf.PdfAnnotation;

namespace eSign.Tests
{
    /// <summary>
    /// The server's GUI jobs without their windows: the note writer and the PDF signing steps of
    /// SignWithNativeUIProgram and BulkSignProgram.
    /// </summary>
    public class GuiJobsTests : IDisposable
    {
        const string Anchor = "Representative of Party A";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "esign-guijobs-" + Guid.NewGuid().ToString("N"));
        readonly bool _insertTimestamp = Settings.InsertTimestamp;

        public GuiJobsTests()
        {
            Directory.CreateDirectory(_dir);
            // No TSA runs here.
            Settings.InsertTimestamp = false;
        }

        public void Dispose()
        {
            Settings.InsertTimestamp = _insertTimestamp;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void AddAnnotation_writes_note_text_inside_its_box()
        {
            string pdf = AppearanceTests.MakePdf(_dir);

            // As WndSign places a new note (85 pt in, 453 wide, 28 high, blue 14 pt), right-aligned.
            PdfUtils.AddAnnotation(pdf, new[] { new PdfAnnotation
            {
                Page = 1, Text = "Đã xem xét", Left = 85, Top = 300, Width = 453, Height = 28,
                FontSize = 14, Color = 0xFF0070C0, Alignment = TextAlignment.Right
            } });

            using (var finder = new PdfTextFinder(pdf))
            {
                var found = finder.FindText("Đã xem xét");
                var box = found.GetDeviceCordinalRect();
                Assert.Equal(1, found.Page);
                Assert.InRange(box.Right, 530f, 538.5f);
                Assert.InRange(box.Top, 300f, 328f);
                Assert.InRange(box.Bottom, 300f, 328f);
            }
        }

        [Fact]
        public void SignWithNativeUI_pdf_task_signs_preset_below_found_text()
        {
            string input = AppearanceTests.MakePdf(_dir), output = Path.Combine(_dir, "signed.pdf");
            var dto = new SignatureDto
            {
                Name = "Bên A",
                Selection = SignatureSelectionDto.Preset,
                Appearance = new SignatureAppearanceDto { Fields = AppearanceTests.PlainAppearance().Fields },
                AutoPosition = AppearanceTests.FindTextPosition(Anchor),
            };
            var program = new SignWithNativeUIProgram("https://a.test", input, output, new SignOptionsDto());

            // SignPdf's first step gives each option its appearance and auto-found placement;
            // WndSign hands a Preset option's both on unchanged to ExecPdfSignTask.
            var option = ((List<SignatureOptions>)Invoke(program, "GetSignatureOptions", new List<SignatureDto> { dto }, new SignatureData(), 0))[0];
            Assert.True(SignAsPdfTask(option, option.Appearance, option.Placement, input, output));

            AssertSignedBelowAnchor(output);
        }

        [Fact]
        public void BulkSign_pdf_task_signs_user_appearance_below_found_text()
        {
            string input = AppearanceTests.MakePdf(_dir), output = Path.Combine(_dir, "signed.pdf");
            var dto = new SignatureDto { Selection = SignatureSelectionDto.User, AutoPosition = AppearanceTests.FindTextPosition(Anchor) };
            var program = new BulkSignProgram("https://a.test", new List<string> { input }, new List<string> { output }, dto);

            // Sign's option, then SignPdf's placement of the user's chosen appearance in this file.
            var option = (SignatureOptions)Invoke(program, "GetSignatureOptions", dto);
            var appearance = AppearanceTests.PlainAppearance();
            var placement = (SignaturePlacement)Invoke(program, "GetOptsLocation", input, dto.AutoPosition, appearance, option, new SignatureData());
            Assert.True(SignAsPdfTask(option, appearance, placement, input, output));

            AssertSignedBelowAnchor(output);
        }

        static object Invoke(object program, string method, params object[] args)
        {
            return program.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(program, args);
        }

        /// <summary>
        /// The signer ExecPdfSignTask and BulkSignProgram.SignPdf build from their task, with the
        /// same Core calls in the same order: both take a SignTaskOptionsVM, which Mono cannot
        /// build (it loads the WPF preview).
        /// </summary>
        static bool SignAsPdfTask(SignatureOptions options, Signature appearance, SignaturePlacement placement, string input, string output)
        {
            var signer = new PDFSigner
            {
                AppName = "Daldaza eSign 2.0",
                SignatureOptions = options,
                CryptoStandard = Settings.SignatureStandard,
                UseTimeStamp = Settings.InsertTimestamp,
                TSAServer = Settings.TSAServer,
                TSAUserName = Settings.TSAUser,
                TSAPassword = Settings.TSAPassword,
                TimestampingHashAlgorithm = Settings.TimestampingHashAlgorithm,
                Signature = appearance,
                SignaturePlacement = placement,
                SignData = new SignatureData { SignedBy = "eSign Signer Test" }
            };
            // VerifyCertAndAsk comes here; Mono cannot compile it (it may show a message box).
            signer.Certificate = SignerTests.Cert;
            signer.InputFile = input;
            signer.OutputFile = output;
            bool signed = false;
            SignatureHelpers.TrySign(() => { signed = signer.Sign(); }, Log.Logger);
            return signed;
        }

        /// <summary>
        /// The signature verifies, and its widget starts where the anchor text starts, 5 points
        /// (the auto position's margin) under it.
        /// </summary>
        static void AssertSignedBelowAnchor(string file)
        {
            var fields = new PdfReader(file).AcroFields;
            var name = fields.GetSignatureNames().Single();
            Assert.True(fields.VerifySignature(name).Verify());

            var widget = fields.GetFieldPositions(name); // page, llx, lly, urx, ury
            using (var finder = new PdfTextFinder(file))
            {
                var text = finder.FindText(Anchor);
                Assert.Equal(text.Page, (int)widget[0]);
                Assert.Equal(text.Rect.Left, widget[1], 0.5);
                Assert.Equal(text.Rect.Bottom - 5, widget[4], 0.5);
            }
        }
    }
}
