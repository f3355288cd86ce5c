using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace eSign.Components.Converters
{
    public class ImageToSourceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var img = value as Image;
            if (img != null)
            {
                try
                {
                    // The stream is left open on purpose: the bitmap reads from it after EndInit,
                    // so disposing it here would break loading.
                    var ms = new MemoryStream();
                    // Saving in RawFormat keeps the source encoding; an image drawn in memory has no
                    // encoder of its own and is saved as PNG.
                    img.Save(ms, img.RawFormat.Guid == System.Drawing.Imaging.ImageFormat.MemoryBmp.Guid ? System.Drawing.Imaging.ImageFormat.Png : img.RawFormat);
                    ms.Seek(0, SeekOrigin.Begin);

                    var bitImg = new BitmapImage();
                    bitImg.BeginInit();
                    bitImg.StreamSource = ms;
                    bitImg.EndInit();
                    return bitImg;
                }
                catch { }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
