using eSign.Core;
using eSign.Core.Pdf;
using eSign.Components.Vms;
using eSign.Core.Signatures;
using eSign.Server.Dtos;
using eSign.Server.Signatures;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Xunit;
using PdfAnnotation = eSign.Core.Pdf.PdfAnnotation;

namespace eSign.Tests
{
    /// <summary>
    /// The server's GUI jobs without their windows: the note writer and the PDF signing steps of
    /// SignWithNativeUIProgram and BulkSignProgram, given the task their window would give.
    /// </summary>
    public class GuiJobsTests : IDisposable
    {
        const string Anchor = "Representative of Party A";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "esign-guijobs-" + Guid.NewGuid().ToString("N"));
        readonly bool _insertTimestamp = Settings.InsertTimestamp, _checkCertificate = Settings.CheckCertificate;

        public GuiJobsTests()
        {
            Directory.CreateDirectory(_dir);
            // No TSA runs here, and the self-signed certificate cannot be checked.
            Settings.InsertTimestamp = false;
            Settings.CheckCertificate = false;
        }

        public void Dispose()
        {
            Settings.InsertTimestamp = _insertTimestamp;
            Settings.CheckCertificate = _checkCertificate;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void AddAnnotationWritesNoteTextInsideItsBox()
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

        /// <summary>
        /// SignPdf's first step gives each option its appearance and auto-found placement, which
        /// WndSign hands on unchanged to ExecPdfSignTask. ExecPdfSignTask itself cannot run under
        /// Mono: its VerifyCertAndAsk needs PresentationFramework (MessageBox).
        /// </summary>
        [Fact]
        public void SignWithNativeUIOptionsPlacePresetBelowFoundText()
        {
            string input = AppearanceTests.MakePdf(_dir);
            var dto = new SignatureDto
            {
                Name = "Bên A",
                Selection = SignatureSelectionDto.Preset,
                Appearance = new SignatureAppearanceDto { Fields = AppearanceTests.PlainAppearance().Fields },
                AutoPosition = AppearanceTests.FindTextPosition(Anchor),
            };
            var program = new SignWithNativeUIProgram("https://a.test", input, Path.Combine(_dir, "signed.pdf"), new SignOptionsDto());

            var option = ((List<SignatureOptions>)Invoke(program, "GetSignatureOptions", new List<SignatureDto> { dto }, new SignatureData(), 0))[0];

            Assert.NotEmpty(option.Appearance.Fields);
            using (var finder = new PdfTextFinder(input))
            {
                var text = finder.FindText(Anchor);
                var rect = text.GetDeviceCordinalRect();
                Assert.Equal(text.Page, option.Placement.Page);
                Assert.Equal(rect.Left, option.Placement.X, 0.5);
                Assert.Equal(rect.Bottom + 5, option.Placement.Y, 0.5);
            }
        }

        [Fact]
        public void BulkSignPdfTaskSignsUserAppearanceBelowFoundText()
        {
            string input = AppearanceTests.MakePdf(_dir), output = Path.Combine(_dir, "signed.pdf");
            var (program, task, position) = BulkSign(input, output);

            Assert.True((bool)Invoke(program, "SignPdf", task, SignerTests.Cert, input, output, position));

            AssertSignedBelowAnchor(output);
        }

        /// <summary>
        /// A signed PDF gets notes as SignWithNativeUIProgram.SignPdf writes them once its window
        /// closes, then a second signature; the first stays valid.
        /// </summary>
        [Fact]
        public void CounterSigningAfterNotesKeepsTheEarlierSignature()
        {
            string input = AppearanceTests.MakePdf(_dir), signed = Path.Combine(_dir, "signed.pdf"), output = Path.Combine(_dir, "countersigned.pdf");
            var (program, task, position) = BulkSign(input, signed);
            Assert.True((bool)Invoke(program, "SignPdf", task, SignerTests.Cert, input, signed, position));

            PdfUtils.AddAnnotation(signed, new[] { new PdfAnnotation { Page = 1, Text = "Đã xem xét", Left = 85, Top = 300, Width = 453, Height = 28, FontSize = 14 } });
            Assert.True((bool)Invoke(program, "SignPdf", task, SignerTests.Cert, signed, output, position));

            var fields = new PdfReader(output).AcroFields;
            Assert.Equal(2, fields.GetSignatureNames().Count);
            Assert.All(fields.GetSignatureNames(), name => Assert.True(fields.VerifySignature(name).Verify(), name));
        }

        /// <summary>
        /// BulkSignProgram with its option for a user-chosen appearance, and the task WndSign's
        /// GetTasks hands on for it. SignTaskOptionsVM's constructor builds a WPF preview, which
        /// Mono cannot load, so the task's fields are set directly.
        /// </summary>
        static (BulkSignProgram, SignTaskOptionsVM, SignatureAutoPosition) BulkSign(string input, string output)
        {
            var dto = new SignatureDto { Selection = SignatureSelectionDto.User, AutoPosition = AppearanceTests.FindTextPosition(Anchor) };
            var program = new BulkSignProgram("https://a.test", new List<string> { input }, new List<string> { output }, dto);
            var task = (SignTaskOptionsVM)FormatterServices.GetUninitializedObject(typeof(SignTaskOptionsVM));
            void Set(string field, object value) => typeof(SignTaskOptionsVM).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(task, value);
            Set("_signatureOptions", Invoke(program, "GetSignatureOptions", dto));
            Set("_signatureAppearance", new SignatureAppearanceVM(AppearanceTests.PlainAppearance()));
            Set("_signatureData", new SignatureData { SignedBy = "eSign Signer Test" });
            return (program, task, dto.AutoPosition);
        }

        static object Invoke(object program, string method, params object[] args)
        {
            return program.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(program, args);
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
