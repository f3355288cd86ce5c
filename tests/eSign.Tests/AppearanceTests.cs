/*
 * Exercises signature placement, template storage and drawing against real files. Small PDFs
 * written with iTextSharp are searched through PdfSignatureLocater and PdfTextFinder. Templates
 * are saved and read back through SignatureAppearanceStore and SignatureAppearanceProvider, and
 * SignatureRenderer is measured, drawn and asked for its text. xUnit builds a fresh instance for
 * each test, so each test gets its own GUID-named temp folder from the constructor, and Dispose
 * deletes it with everything in it. MakePdf, PlainAppearance and FindTextPosition build the shared
 * inputs and return new objects on each call, so a test may change what it gets.
 */
using eSign.Core;
using eSign.Core.Signatures;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Xunit;

namespace eSign.Tests
{
    public class AppearanceTests : IDisposable
    {
        const string AnchorText = "Representative of Party A";
        /// <summary>
        /// The GUID makes the folder name unique, so parallel tests never share files. The folder
        /// name is fixed per instance, and since every test runs on its own instance, helpers such
        /// as MakePdf can use fixed file names inside it.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "esign-appearance-" + Guid.NewGuid().ToString("N"));

        public AppearanceTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Two A4 pages; the anchor line is drawn in Helvetica 12 on page 2 with its baseline at
        /// (100, 700) in PDF space, i.e. 142 points below the top edge.
        /// </summary>
        internal static string MakePdf(string dir)
        {
            // FileMode.Create overwrites an existing doc.pdf, so calling MakePdf twice in one
            // folder gives the same file rather than an error.
            string path = Path.Combine(dir, "doc.pdf");
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var doc = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                // Page 1 needs content of its own. Otherwise NewPage on an empty page starts no
                // new page, and the anchor would land on page 1.
                doc.Add(new Paragraph("First page"));
                doc.NewPage();
                var cb = writer.DirectContent;
                cb.BeginText();
                cb.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false), 12);
                cb.SetTextMatrix(100, 700);
                cb.ShowText(AnchorText);
                cb.EndText();
                doc.Close();
            }
            return path;
        }

        /// <summary>
        /// Description mode with no image, and two fields: the signer's name and the time with a
        /// fixed format. Tests below rely on this field order and on that format string.
        /// </summary>
        internal static Signature PlainAppearance()
        {
            return new Signature
            {
                Id = "plain",
                RenderingMode = SignatureRenderingMode.Description,
                Fields =
                {
                    new SignatureField { Type = SignatureFieldType.Name, Caption = "Ký bởi: " },
                    new SignatureField { Type = SignatureFieldType.Time, Caption = "Giờ ký: ", Format = "dd/MM/yyyy HH:mm" },
                },
            };
        }

        /// <summary>
        /// One pattern, with the signature placed at the start of the found text horizontally and
        /// after it vertically, 5 points away. No horizontal margin is set, which the fallback
        /// test's X of 0 depends on.
        /// </summary>
        internal static SignatureAutoPosition FindTextPosition(string text)
        {
            return new SignatureAutoPosition
            {
                Method = SignaturePositionMethod.FindText,
                Patterns = new List<TextFindingPattern> { new TextFindingPattern { Pattern = text } },
                PositionX = SignatureRelativePosition.Start,
                PositionY = SignatureRelativePosition.After,
                MarginY = 5,
            };
        }

        [Fact]
        public void LocaterPlacesSignatureBelowFoundTextOnItsPage()
        {
            var data = new SignatureData { SignedBy = "Nguyễn Văn A" };
            // The measured size is passed on to the locater, so the found place must keep exactly
            // this width.
            var size = SignatureRenderer.MeasureSignature(PlainAppearance(), data, null, 300f, 200f);

            using (var locater = PdfSignatureLocater.FromFile(MakePdf(_dir)))
            {
                // The search text is lower case while the page reads "Party A", so the test
                // requires the match to ignore case.
                Assert.True(locater.TryFindLocation(FindTextPosition("party a"), size.Width, size.Height, out var place));

                Assert.Equal(2, place.Page);
                Assert.Equal(size.Width, place.Width);
                Assert.Equal(Alignment.Near, place.HAlignment);
                Assert.Equal(Alignment.Near, place.VAlignment);
                // Left edge lines up with the text; the top sits just under the text line
                // (baseline 142 from the top, descent about 3, then the 5 point margin).
                Assert.InRange(place.X, 99f, 101f);
                // A range rather than one value, because the descent comes from the font's
                // metrics: 142 + about 3 + 5 is about 150.
                Assert.InRange(place.Y, 145f, 155f);
            }
        }

        [Fact]
        public void LocaterReportsTextNotFoundAndFindLocationKeepsOnlyTheSize()
        {
            using (var locater = PdfSignatureLocater.FromFile(MakePdf(_dir)))
            {
                Assert.False(locater.TryFindLocation(FindTextPosition("Party B"), 150, 50, out var place));
                // A failed search must leave the out value null, not a half-filled place.
                Assert.Null(place);

                // FindLocation does not fail when nothing is found. It returns page 1 at 0, 0 with
                // the requested 120 by 40 size.
                var fallback = locater.FindLocation(FindTextPosition("Party B"), 120, 40);
                // Page is an int and is widened to float so the five values compare as one array.
                Assert.Equal(new[] { 1f, 0f, 0f, 120f, 40f }, new[] { fallback.Page, fallback.X, fallback.Y, fallback.Width, fallback.Height });
            }
        }

        [Fact]
        public void LocaterUsesPageFallbackWhenTextIsMissing()
        {
            var pos = FindTextPosition("Party B");
            // Fallbacks are tried in list order after the main rule fails.
            pos.Fallbacks = new List<AutoPositionFallback>
            {
                // Needs pattern 0 to be found, so it must be skipped.
                new AutoPositionFallback { Found = new List<int> { 0 }, Method = SignaturePositionMethod.Page, Page = 1 },
                new AutoPositionFallback { Method = SignaturePositionMethod.Page, Page = 1, PageOrder = PageOrder.Descending, PositionX = SignatureRelativePosition.End, PositionY = SignatureRelativePosition.End },
            };

            using (var locater = PdfSignatureLocater.FromFile(MakePdf(_dir)))
            {
                // Page 1 counted in descending order is the last page, 2 of the two written by
                // MakePdf.
                Assert.True(locater.TryFindLocation(pos, 150, 50, out var place));

                // Last page, bottom-right corner of the page, the main rule's 5 point margin kept.
                Assert.Equal(2, place.Page);
                Assert.Equal(Alignment.Far, place.HAlignment);
                Assert.Equal(Alignment.Far, place.VAlignment);
                // With Far alignment the expected values are 0 and 5, not page coordinates of the
                // corner. X is 0 because the main rule sets no horizontal margin. The third
                // argument is the number of decimal places compared.
                Assert.Equal(0f, place.X, 2);
                Assert.Equal(5f, place.Y, 2);
            }
        }

        [Fact]
        public void SavedUserAppearanceReadsBackThroughProvider()
        {
            // TestEnvironment points the user folders at a temp folder.
            var store = SignatureAppearanceStore.OpenStore(Helper.GetSignatureDir(), false);
            var sgn = PlainAppearance();
            sgn.Id = "sgn1";
            sgn.Label = "Mẫu của tôi";
            sgn.RenderingMode = SignatureRenderingMode.DescriptionAtRight;
            // Drawn in memory, as the image editor makes it.
            sgn.Image = new Bitmap(40, 20);
            sgn.FontFamily = "DejaVu Sans";
            sgn.FontSize = 11;
            sgn.FontStyle = Core.Signatures.FontStyle.Bold;
            sgn.TextColor = 0x123456;
            store.Items.Add(sgn);
            store.DefaultSignature = "sgn1";
            // The arguments are X, Y, width, height, horizontal and vertical alignment, in the
            // order the assertion at 671 reads them back.
            store.SignaturePlacement.SetValue(10.5f, 20.25f, 160, 60, Alignment.Far, Alignment.Near);
            store.SignaturePlacement.Page = 2;
            store.SignaturePlacement.PageCountDirection = PageOrder.Descending;
            // Items and settings are written by separate calls. Both are needed, or the provider
            // would find the template but not the default or the placement.
            store.SaveItems();
            store.SaveSettings();

            // A new provider reads from disk, so the assertions check a round trip, not the
            // objects built above.
            var provider = new SignatureAppearanceProvider();
            var read = provider.GetById("sgn1");

            Assert.Equal("sgn1", provider.DefaultId);
            Assert.Equal("sgn1", provider.GetDefault().Id);
            Assert.Equal("Mẫu của tôi", read.Label);
            Assert.Equal(SignatureRenderingMode.DescriptionAtRight, read.RenderingMode);
            Assert.Equal(new[] { SignatureFieldType.Name, SignatureFieldType.Time }, read.Fields.Select(x => x.Type).ToArray());
            Assert.Equal("dd/MM/yyyy HH:mm", read.Fields[1].Format);
            // Only the size of the blank bitmap is compared, since its pixels carry nothing to
            // check.
            Assert.Equal(new Size(40, 20), read.Image.Size);
            Assert.Equal("DejaVu Sans", read.FontFamily);
            Assert.Equal(11f, read.FontSize);
            Assert.Equal(Core.Signatures.FontStyle.Bold, read.FontStyle);
            // Only the low 24 colour bits are compared; the top byte of the value read back is
            // masked off.
            Assert.Equal(0x123456, read.TextColor & 0xFFFFFF);

            var place = provider.Placement;
            Assert.Equal(new object[] { 2, PageOrder.Descending, 10.5f, 20.25f, 160f, 60f, Alignment.Far, Alignment.Near },
                new object[] { place.Page, place.PageCountDirection, place.X, place.Y, place.Width, place.Height, place.HAlignment, place.VAlignment });
        }

        [Fact]
        public void OpenStoreWithMustExistGivesNullForMissingFolder()
        {
            string missing = Path.Combine(_dir, "none");

            // mustExist true turns a missing folder into null. False gives an empty store, whose
            // GetDefaultOrFirst is then null.
            Assert.Null(SignatureAppearanceStore.OpenStore(missing, true));
            var store = SignatureAppearanceStore.OpenStore(missing, false);
            Assert.Empty(store.Items);
            Assert.Null(store.GetDefaultOrFirst());
        }

        [Fact]
        public void SaveItemsDeletesFilesOfRemovedItems()
        {
            var store = SignatureAppearanceStore.OpenStore(_dir, false);
            store.Items.Add(new Signature { Id = "a" });
            store.Items.Add(new Signature { Id = "ba" });
            // Each item is saved as its Id plus ".sgn", here "a.sgn" and "ba.sgn".
            store.SaveItems();

            // "ba.sgn" ends with "a.sgn", so only a whole-name match may keep a file.
            store.Items.RemoveAll(x => x.Id == "ba");
            store.SaveItems();

            Assert.Equal(new[] { "a.sgn" }, Directory.GetFiles(_dir, "*.sgn").Select(Path.GetFileName));
            // Reopening with mustExist true shows the remaining file still reads back as item "a".
            Assert.Equal("a", SignatureAppearanceStore.OpenStore(_dir, true).Items.Single().Id);
        }

        [Fact]
        public void UnreadableSgnIsSkippedAndUnknownDefaultFallsBackToFirst()
        {
            File.WriteAllText(Path.Combine(_dir, "broken.sgn"), "<signature>v1 or garbage</signature>");
            File.WriteAllText(Path.Combine(_dir, "noid.sgn"), "{\"label\":\"x\"}");
            // The settings name a default that matches no item, and a page of "x" that cannot be
            // read as a number, next to a readable x of 7.
            File.WriteAllText(Path.Combine(_dir, "conf"), "<conf><default value=\"gone\"/><place page=\"x\" x=\"7\"/></conf>");

            var store = SignatureAppearanceStore.OpenStore(_dir, true);

            // broken.sgn is skipped. noid.sgn has no id, so its Id comes from the file name. With
            // "gone" unmatched, the first item readable from the folder is returned.
            Assert.Equal("noid", store.GetDefaultOrFirst().Id);
            Assert.Equal("gone", store.DefaultSignature);
            // The unreadable page value keeps the default of 1, while the readable X of 7 is still
            // applied.
            Assert.Equal(1, store.SignaturePlacement.Page);
            Assert.Equal(7f, store.SignaturePlacement.X);
        }

        [Fact]
        public void RendererDrawsNonEmptyImageWithinMeasuredSize()
        {
            var sgn = PlainAppearance();
            sgn.RenderingMode = SignatureRenderingMode.DescriptionAtRight;
            sgn.Image = PngImage(60, 30);
            var data = new SignatureData { SignedBy = "Nguyễn Văn A", SignedTime = new DateTime(2024, 1, 2, 3, 4, 0) };

            var size = SignatureRenderer.MeasureSignature(sgn, data, null, 300f, 200f);
            // Rounded up to whole pixels, so the edge of the measured box counts as inside.
            int w = (int)Math.Ceiling(size.Width), h = (int)Math.Ceiling(size.Height);

            // A margin of 20 pixels around the measured box must stay untouched.
            using (var bmp = new Bitmap(w + 20, h + 20))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    // Drawn at the origin with the same 300 by 200 bound used for measuring, so
                    // the drawing must fit the measured box.
                    SignatureRenderer.Render(g, sgn, data, null, 0, 0, 300f, 200f);
                }
                bool inside = false, outside = false;
                // A new Bitmap starts fully transparent, so any pixel with nonzero alpha was
                // drawn. Drawn pixels must appear inside the box and never in the 20 pixel margin.
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).A != 0)
                        {
                            if (x < w && y < h) inside = true; else outside = true;
                        }
                Assert.True(inside);
                Assert.False(outside);
            }

            // An image as wide as the bound leaves the caption no room: it wraps word by word
            // instead of running on in one line.
            var oneLine = SignatureRenderer.MeasureSignature(PlainAppearance(), data, null, 0f, 0f);
            sgn.Image = PngImage(600, 30);
            // This overload also gives the caption's rectangle. The first out value is discarded.
            SignatureRenderer.MeasureSignature(sgn, data, null, 300f, 200f, out _, out RectangleF caption);
            Assert.True(caption.Width < oneLine.Width / 2);
        }

        /// <summary>
        /// A line drawn in two runs, "Signed by" and ": Nguyen" with three trailing spaces: trimming
        /// the spaces cuts inside the last run. Found twice on one finder, the second from its cache.
        /// </summary>
        [Fact]
        public void FoundWordKeepsItsWidthWhenTrailingSpacesOfItsLineAreTrimmed()
        {
            var font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false);
            string path = Path.Combine(_dir, "runs.pdf");
            using (var fs = new FileStream(path, FileMode.Create))
            {
                var doc = new Document(PageSize.A4);
                var writer = PdfWriter.GetInstance(doc, fs);
                doc.Open();
                var cb = writer.DirectContent;
                cb.BeginText();
                cb.SetFontAndSize(font, 12);
                cb.SetTextMatrix(100, 700);
                cb.ShowText("Signed by");
                // The second ShowText continues where the first ended, so both runs lie on one
                // baseline in one text block.
                cb.ShowText(": Nguyen   ");
                cb.EndText();
                doc.Close();
            }

            using (var finder = new eSign.Core.Pdf.PdfTextFinder(path))
            {
                for (int i = 0; i < 2; i++)
                {
                    // Six characters from index 0 cover "Signed" only, and no trailing space may
                    // be added to the match.
                    var found = finder.FindText("Signed", start: 0, length: 6, maxTrailingSpace: 0);
                    // The width is compared to Helvetica's own width for "Signed" at size 12. Both
                    // values are rounded to one decimal place.
                    Assert.Equal(font.GetWidthPoint("Signed", 12), found.Rect.Right - found.Rect.Left, 1);
                }
            }
        }

        /// <summary>
        /// The older version's templates keep numbers with a dot, read the same under the Vietnamese
        /// culture, where the dot groups thousands.
        /// </summary>
        [Fact]
        public void V1TemplateFontSizeReadsTheSameUnderVietnameseCulture()
        {
            string path = Path.Combine(_dir, "old.sgn");
            File.WriteAllText(path, "<signature><label value=\"Cũ\"/><font family=\"Arial\" size=\"10.5\"/></signature>");
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Under vi-VN the dot groups thousands, so parsing "10.5" with the current culture
            // would give 105. The test requires 10.5.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("vi-VN");
            try
            {
                Assert.Equal(10.5f, eSign.Core.Migrations.SignatureV1.FromFile(path).FontSize);
            }
            finally
            {
                // The culture is restored even when the assertion fails, so later tests on this
                // thread do not run under vi-VN.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SignatureTextFollowsFieldsAndFillsTemplateTags()
        {
            var sgn = new Signature
            {
                Fields =
                {
                    new SignatureField { Type = SignatureFieldType.Name, Caption = "Ký bởi: " },
                    // No caption and no value: the line is left out.
                    new SignatureField { Type = SignatureFieldType.Email },
                    new SignatureField { Type = SignatureFieldType.Text, Value = "{org} / {signedBy,6} {unknown}." },
                    new SignatureField { Type = SignatureFieldType.Time, Caption = "Giờ: ", Format = "yyyy-MM-dd" },
                },
            };
            // The property name Orgnization is spelled as the class declares it.
            var data = new SignatureData { SignedBy = "An", Orgnization = "Cty X", SignedTime = new DateTime(2024, 5, 6) };

            string text = SignatureRenderer.GetSignatureText(sgn, data);

            // {org} gives "Cty X". {signedBy,6} right-aligns "An" in six characters, giving four
            // spaces before it, and {unknown} gives nothing, leaving " .". The empty last element
            // shows the text ends with a line break.
            Assert.Equal(new[] { "Ký bởi: An", "Cty X /     An .", "Giờ: 2024-05-06", "" }, text.Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }

        static System.Drawing.Image PngImage(int width, int height)
        {
            // Loaded back from PNG bytes, as an image picked from a file would be, so it keeps a
            // format it can be saved in.
            using (var bmp = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.DarkRed);
                }
                // The stream is not disposed, because an Image made by FromStream needs its stream
                // open for as long as the image is used.
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                ms.Position = 0;
                return System.Drawing.Image.FromStream(ms);
            }
        }
    }
}
