/*
 * Converts between GDI+ Image objects and PNG bytes or Base64 strings.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace eSign.Core.Signatures
{
    public static class Imaging
    {
        /// <summary>
        /// Always encodes as PNG, whatever the image's original format.
        /// </summary>
        public static byte[] getImageData(Image img)
        {
            using (MemoryStream m = new MemoryStream())
            {
                img.Save(m, ImageFormat.Png);
                return m.ToArray();
            }
        }

        public static string ConvertImageToBase64(Image img)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // In-memory bitmaps have no file format to reuse, so they are saved as PNG; other
                // images keep their original format.
                img.Save(ms, img.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : img.RawFormat);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static Image ConvertBase64ToImage(string data)
        {
            try
            {
                byte[] imageBytes = Convert.FromBase64String(data);
                // The stream is left open because GDI+ needs it for the image's lifetime. Any
                // decode or Base64 failure returns null.
                MemoryStream ms = new MemoryStream(imageBytes);
                return Image.FromStream(ms);
            }
            catch { return null; }
        }
    }
}
