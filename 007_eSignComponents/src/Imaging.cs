/*
 * Converts a System.Drawing image into a WPF ImageSource. The image is encoded into a memory
 * stream, falling back to PNG if its own format cannot be written, and the stream is then decoded
 * into a BitmapImage. Null input or any failure yields null.
 */
namespace eSign.Components
{
    class Imaging
    {
        public static System.Windows.Media.ImageSource ImageToImageSource(System.Drawing.Image image)
        {
            if (image != null)
            {
                try
                {
                    var ms = new System.IO.MemoryStream();
                    try
                    {
                        image.Save(ms, image.RawFormat);
                    }
                    catch
                    {
                        image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    }
                    // Saving leaves the stream positioned at its end, so it must be rewound before
                    // decoding.
                    ms.Seek(0, System.IO.SeekOrigin.Begin);
                    var imgSource = new System.Windows.Media.Imaging.BitmapImage();
                    imgSource.BeginInit();
                    imgSource.StreamSource = ms;
                    imgSource.EndInit();
                    return imgSource;
                }catch { }
            }
            return null;
        }
    }
}
