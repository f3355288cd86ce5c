using System.Collections.Generic;
using System.IO;
using System.Linq;
using eSign.Core.Pdf;
using iTextSharp.text;
using iTextSharp.text.pdf;
using PdfAnnotation = eSign.Core.Pdf.PdfAnnotation;

namespace eSign.Core.Signatures
{
    public static class PdfUtils
    {
        /// <summary>
        /// Writes the text notes into the page content of the PDF at path, in place: each note's
        /// box (points from the page's top-left corner) is filled when Fill has alpha, then its
        /// text is set in it with the note's font size, colour, style and alignment. The notes go
        /// in as an incremental update, so earlier signatures stay valid; with no notes the file is
        /// left untouched.
        /// </summary>
        public static void AddAnnotation(string path, IEnumerable<PdfAnnotation> annotations)
        {
            if (!annotations.Any()) return;

            var input = File.ReadAllBytes(path);
            using (var output = new MemoryStream())
            {
                var reader = new PdfReader(input);
                var stamper = new PdfStamper(reader, output, '\0', true);
                var baseFont = PdfFontFactory.CreateEmbeddedFont(null);
                foreach (var a in annotations)
                {
                    var pageHeight = reader.GetPageSize(a.Page).Height;
                    float left = (float)a.Left, right = (float)(a.Left + a.Width);
                    float top = pageHeight - (float)a.Top, bottom = top - (float)a.Height;
                    var canvas = stamper.GetOverContent(a.Page);
                    if ((a.Fill >> 24) != 0)
                    {
                        canvas.SaveState();
                        canvas.SetColorFill(ToColor(a.Fill));
                        canvas.Rectangle(left, bottom, right - left, top - bottom);
                        canvas.Fill();
                        canvas.RestoreState();
                    }
                    var style = (a.Bold ? Font.BOLD : 0) | (a.Italic ? Font.ITALIC : 0) | (a.UnderLine ? Font.UNDERLINE : 0);
                    var font = new Font(baseFont, a.FontSize, style, ToColor(a.Color));
                    var column = new ColumnText(canvas);
                    column.SetSimpleColumn(new Phrase(a.Text ?? "", font), left, bottom, right, top, a.FontSize * 1.2f, ToElementAlign(a.Alignment));
                    column.Go();
                }
                stamper.Close();
                reader.Close();
                File.WriteAllBytes(path, output.ToArray());
            }
        }

        private static BaseColor ToColor(uint argb)
        {
            return new BaseColor((int)((argb >> 16) & 0xFF), (int)((argb >> 8) & 0xFF), (int)(argb & 0xFF), (int)(argb >> 24));
        }

        private static int ToElementAlign(TextAlignment alignment)
        {
            switch (alignment)
            {
                case TextAlignment.Center:
                    return Element.ALIGN_CENTER;
                case TextAlignment.Right:
                    return Element.ALIGN_RIGHT;
                case TextAlignment.Justify:
                    return Element.ALIGN_JUSTIFIED;
                default:
                    return Element.ALIGN_LEFT;
            }
        }
    }
}
