/*
 * Exercises conversion to PDF with the OpenOffice tooling in three ways. The first goes through
 * the server's storage and ConversionService. The second calls Converter.Convert directly and then
 * places signatures on the result. The third runs OpenOfficeConverter from a folder whose path has
 * spaces. All three feed it a minimal .docx built in memory by Docx. Settings.ConversionTool is
 * static, so each test sets it before converting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Text;
using System.Threading.Tasks;
using eSign.Conversion;
using eSign.Core;
using eSign.Core.Conversion;
using eSign.Core.Pdf;
using eSign.Core.Signatures;
using eSign.Server.Abstraction;
using eSign.Server.Extensions;
using eSign.Server.Infrastructures;
using eSign.Server.Services;
using Xunit;

namespace eSign.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Searched for whole in converted output. Its "brown fox" part serves as the placement
        /// anchor.
        /// </summary>
        const string Sentence = "The quick brown fox signs here.";

        /// <summary>
        /// LibreOffice, run through tools/unoconv.py by the python.bin on PATH, turns a stored
        /// .docx into a new stored PDF holding its text; an .xml file is not convertible.
        /// </summary>
        [Fact]
        public async Task DocxConvertsToNewStoredPdfWithItsText()
        {
            Settings.ConversionTool = ConversionTooling.OpenOffice;
            using (var services = new ServiceContainerBuilder().RegisterDefault().Build())
            {
                var storage = services.Resolve<IStorageService>();
                var conversion = services.Resolve<ConversionService>();
                // PushFile stores the stream under the given name and returns a record whose Id
                // the other calls take.
                var docx = await storage.PushFile("letter.docx", null, Docx(Sentence));
                var xml = await storage.PushFile("data.xml", null, new MemoryStream(Encoding.UTF8.GetBytes("<a/>")));

                // The .docx id is accepted and the .xml id refused.
                Assert.True(conversion.CanConvertToPdf(docx.Id));
                Assert.False(conversion.CanConvertToPdf(xml.Id));
                var pdfId = await conversion.ConvertToPdf(docx.Id);

                // Conversion stores a new file rather than replacing the source.
                Assert.NotEqual(docx.Id, pdfId);
                // ResolveFileLocation turns the stored id into a path that PdfTextFinder can open.
                using (var finder = new PdfTextFinder(storage.ResolveFileLocation(pdfId)))
                {
                    Assert.NotNull(finder.FindText(Sentence));
                }
            }
        }

        /// <summary>
        /// LibreOffice writes /Ascent 0 /Descent 0 in its font descriptors; the found phrase still
        /// has its font's height, so boxes placed after it and before it (no margin) leave its line
        /// between them.
        /// </summary>
        [Fact]
        public void SignatureBoxesOnLibreOfficePdfClearThePhraseLine()
        {
            Settings.ConversionTool = ConversionTooling.OpenOffice;
            // A GUID-named folder keeps each run's files apart.
            var dir = Path.Combine(TestEnvironment.Root, "convert-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string docx = Path.Combine(dir, "letter.docx"), pdf = Path.Combine(dir, "letter.pdf");
            using (var file = File.Create(docx))
                Docx(Sentence).CopyTo(file);
            Converter.Convert(docx, pdf);

            using (var locater = PdfSignatureLocater.FromFile(pdf))
            {
                // Finds "brown fox" and places a 100 × 40 box at the given horizontal and vertical
                // positions relative to it.
                SignaturePlacement Place(SignatureRelativePosition x, SignatureRelativePosition y)
                {
                    var pos = new SignatureAutoPosition
                    {
                        Method = SignaturePositionMethod.FindText,
                        Patterns = new List<TextFindingPattern> { new TextFindingPattern { Pattern = "brown fox" } },
                        PositionX = x,
                        PositionY = y,
                    };
                    // A failed search fails the test here instead of returning an empty placement.
                    Assert.True(locater.TryFindLocation(pos, 100, 40, out var place));
                    return place;
                }

                var start = Place(SignatureRelativePosition.Start, SignatureRelativePosition.After);
                var center = Place(SignatureRelativePosition.Center, SignatureRelativePosition.Before);
                var end = Place(SignatureRelativePosition.End, SignatureRelativePosition.After);
                // Start and End both sit After the phrase at the same Y, so the horizontal choice
                // leaves the vertical one unchanged.
                Assert.Equal(start.Y, end.Y);
                // The Before box ends at center.Y + 40 and the After box starts at start.Y. Their
                // difference is the height of the phrase's line, which must be 10 to 20 pt rather
                // than zero.
                Assert.InRange(start.Y - (center.Y + 40), 10f, 20f);
            }
        }

        /// <summary>
        /// The program may be installed in a folder whose path holds spaces.
        /// </summary>
        [Fact]
        public void ConverterRunsItsScriptFromAFolderWithSpaces()
        {
            // The folder name deliberately contains spaces.
            var dir = Path.Combine(TestEnvironment.Root, "Program Files " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string script = Path.Combine(dir, "unoconv.py"), docx = Path.Combine(dir, "letter.docx"), pdf = Path.Combine(dir, "letter.pdf");
            // Copies the script shipped in the tools folder beside the Converter assembly into the
            // spaced folder.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(Converter).Assembly.Location), "tools", "unoconv.py"), script);
            using (var file = File.Create(docx))
                Docx(Sentence).CopyTo(file);

            new OpenOfficeConverter(new OpenOfficeConverterOptions { UnoconvPath = script, Timeout = 180000 }).Convert(docx, pdf);

            using (var finder = new PdfTextFinder(pdf))
                Assert.NotNull(finder.FindText(Sentence));
        }

        /// <summary>
        /// A minimal OOXML word document: one paragraph holding the text.
        /// </summary>
        static Stream Docx(string text)
        {
            // The package writes its zip content into this stream.
            var stream = new MemoryStream();
            using (var package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite))
            {
                // The main document part sits at /word/document.xml with its content type. The
                // officeDocument relationship added below is how a reader finds it.
                var part = package.CreatePart(new Uri("/word/document.xml", UriKind.Relative),
                    "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml");
                using (var writer = new StreamWriter(part.GetStream()))
                {
                    writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\">"
                        + "<w:body><w:p><w:r><w:t>" + text + "</w:t></w:r></w:p></w:body></w:document>");
                }
                package.CreateRelationship(part.Uri, TargetMode.Internal,
                    "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument");
            }
            // Package writes its content when disposed, so the bytes are taken after the using
            // block. The copy starts at position 0, ready to read.
            return new MemoryStream(stream.ToArray());
        }
    }
}
