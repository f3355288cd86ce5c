/*
 * Static helpers that turn a System.Drawing image into bytes or Base64 text and back, with an
 * in-memory stream as the bridge each way.
 */
using System.IO;
using System.Windows.Interop;
using System.Windows.Media;
using Image = System.Drawing.Image;

namespace LibESign
{
    internal static class Imaging
    {
        #region Methods

        public static byte[] getImageData(Image img)
        {
            using (var memStream = new MemoryStream())
            {
                // Encodes as PNG regardless of the format the image was loaded from.
                img.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);

                var imgData = memStream.ToArray();

                memStream.Close();

                return imgData;
            }
        }

        public static string ConvertImageToBase64(Image img)
        {
            using (var memStream = new MemoryStream())
            {
                // Uses the image's own format rather than PNG.
                img.Save(memStream, img.RawFormat);

                var imgData = memStream.ToArray();

                return System.Convert.ToBase64String(imgData);
            }
        }

        public static Image ConvertBase64ToImage(string data)
        {
            try
            {
                var imgData = System.Convert.FromBase64String(data);

                // The stream stays open because an image from Image.FromStream needs its stream
                // for as long as the image is used.
                var memStream = new MemoryStream(imgData);
                return Image.FromStream(memStream);
            }
            catch
            {
                // Malformed Base64 or undecodable image data yields null instead of an exception.
                return null;
            }
        }
        #endregion
    }
}
