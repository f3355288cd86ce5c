/*
 * Draws a signature into an in-memory GDI+ bitmap and returns it to WPF as an image source. The
 * bound values must come in order: the Signature, its SignatureData, SignatureOptions, and the
 * SignaturePlacement whose Width and Height size the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Globalization;
using System.Windows.Data;
using eSign.Components.Helpers;
using eSign.Core.Signatures;

namespace eSign.Components.Converters
{
    class SignatureImageConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values[0] == null || !(values[0] is Signature)) return null;

            var sig = (Signature)values[0];
            var data = (SignatureData)values[1];
            var opts = (SignatureOptions)values[2];
            var limits = (SignaturePlacement)values[3];

            // Sizes are rounded to whole pixels, and a bitmap needs positive dimensions. For
            // example, 120.4 by 0.4 becomes 120 by 0, so no image is returned.
            var w = (int)Math.Round(limits.Width);
            var h = (int)Math.Round(limits.Height);
            if (w <= 0 || h <= 0) return null;
            
            using (
                var bmp = new Bitmap(w, h))
            {
                // The bitmap is tagged with the same Dpis.Document resolution that the
                // point-to-pixel conversion treats as the document side.
                bmp.SetResolution(Dpis.Document, Dpis.Document);
                using (var gfx = Graphics.FromImage(bmp))
                {
                    gfx.SmoothingMode = SmoothingMode.HighQuality;
                    gfx.TextRenderingHint = TextRenderingHint.AntiAlias;
                    SignatureRenderer.Render(gfx, sig, data, opts, 0, 0, limits.Width, limits.Height);
                }
                return Imaging.ImageToImageSource(bmp);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
