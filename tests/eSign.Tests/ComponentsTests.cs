/*
 * Exercises three components: PDFRender's page sizes and bitmaps, PageList's on-disk cache of
 * rendered pages, and ObservableSyncBackCollection copying edits into a Signature's field list.
 * Each instance works in its own temporary folder, which the constructor creates and Dispose
 * deletes with everything in it. MakePdf writes a one-page test document there. The page size is
 * fractional, and the size checks compare to three decimal places.
 */
using eSign.Components.Forms;
using eSign.Components.Pdf;
using eSign.Components.Vms;
using eSign.Core.Signatures;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using PdfRect = eSign.Components.Pdf.Rectangle;

namespace eSign.Tests
{
    public class ComponentsTests : IDisposable
    {
        const float PageWidth = 300.5f;
        const float PageHeight = 200.25f;

        /// <summary>
        /// A GUID makes the folder unique to each instance, so cache files never carry over between
        /// tests.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "esign-components-" + Guid.NewGuid().ToString("N"));

        public ComponentsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// One page of 300.5 x 200.25 pt with a black 50 pt square in its top-left corner.
        /// </summary>
        string MakePdf()
        {
            // A fixed name inside the instance folder; a second call overwrites it.
            string path = Path.Combine(_dir, "doc.pdf");
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var doc = new Document(new iTextSharp.text.Rectangle(PageWidth, PageHeight));
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                var cb = writer.DirectContent;
                cb.SetRgbColorFill(0, 0, 0);
                // PDF's origin is the bottom-left corner, so y = PageHeight - 50 puts the 50 pt
                // square at the top.
                cb.Rectangle(0, PageHeight - 50, 50, 50);
                cb.Fill();
                doc.Close();
            }
            return path;
        }

        [Fact]
        public void RendersFirstPageAtItsSizeTimesZoom()
        {
            using (var renderer = new PDFRender(MakePdf()))
            {
                // Page indexes here start at 0.
                SizeF size = renderer.GetPageSize(0);
                Assert.Equal(PageWidth, size.Width, 3);
                Assert.Equal(PageHeight, size.Height, 3);

                // As the placement editor asks: points to 96 per inch, times the zoom.
                double zoom = 1.5;
                // Width: 300.5 × 96 / 72 × 1.5 = 601. Height: 200.25 × 2 = 400.5, which
                // Math.Round's round-half-to-even turns into 400.
                var width = (float)Math.Round(size.Width * 96 / 72 * zoom);
                var height = (float)Math.Round(size.Height * 96 / 72 * zoom);
                // Only Right and Bottom are set, giving the target pixel size measured from the
                // origin.
                using (var image = (Bitmap)renderer.RenderPageImage(0, new PdfRect { Right = width, Bottom = height }))
                {
                    Assert.Equal((int)width, image.Width);
                    Assert.Equal((int)height, image.Height);
                    // The square is 100 px at 2 px per point, at the top left; the paper is white.
                    Assert.True(image.GetPixel(10, 10).GetBrightness() < 0.2f);
                    Assert.Equal(Color.White.ToArgb(), image.GetPixel(image.Width - 10, image.Height - 10).ToArgb());
                }
            }
        }

        [Fact]
        public async Task PageListKeepsToPixelBudgetAndRendersAgainOnlyWhenInvalidated()
        {
            using (var renderer = new PDFRender(MakePdf()))
            {
                // Zoom 1.0, with a budget of 20000 pixels per page image.
                var pages = new PageList(renderer, Path.Combine(_dir, "cache"), 1.0, 20000);
                string path = await pages.GetPageAsync(0, CancellationToken.None);
                using (var image = System.Drawing.Image.FromFile(path))
                {
                    // 400 x 267 px at full quality is shrunk, keeping the page's shape.
                    Assert.InRange(image.Width * image.Height, 19000, 20000);
                    // 300.5 / 200.25 is about 1.5006, so the shrunk image must keep that ratio.
                    Assert.InRange(image.Width / (double)image.Height, 1.48, 1.52);
                }

                // Overwriting the cached file shows whether the next call renders again.
                File.WriteAllText(path, "stale");
                // The same path comes back and the junk content survives, so a cached file is
                // reused without checking what it holds.
                Assert.Equal(path, await pages.GetPageAsync(0, CancellationToken.None));
                Assert.Equal("stale", File.ReadAllText(path));

                // After Invalidate, the page is rendered again to the same path, and the file
                // loads as an image again.
                pages.Invalidate(0);
                await pages.GetPageAsync(0, CancellationToken.None);
                using (var image = System.Drawing.Image.FromFile(path))
                {
                    Assert.True(image.Width > 0);
                }
            }
        }

        [Fact]
        public void FieldEditsReachTheSignaturesOwnList()
        {
            var name = new SignatureField { Type = SignatureFieldType.Name };
            var time = new SignatureField { Type = SignatureFieldType.Time };
            var reason = new SignatureField { Type = SignatureFieldType.Reason };
            var signature = new Signature { Fields = { name, time, reason } };
            // Wraps signature.Fields, so the edits below should land in that list.
            var fields = new ObservableSyncBackCollection<SignatureField>(signature.Fields);

            // Starting from [Name, Time, Reason], the move gives [Name, Reason, Time]. The removal
            // then gives [Reason, Time], and the add gives [Reason, Time, Location], the order
            // asserted.
            fields.Move(2, 1);
            fields.Remove(name);
            fields.Add(new SignatureField { Type = SignatureFieldType.Location });

            Assert.Equal(new[] { SignatureFieldType.Reason, SignatureFieldType.Time, SignatureFieldType.Location },
                signature.Fields.ConvertAll(f => f.Type).ToArray());
        }
    }
}
