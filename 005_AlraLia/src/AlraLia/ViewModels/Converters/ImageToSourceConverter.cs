using System;
using System.Linq;
using System.Windows.Data;

namespace AlraLia.ViewModels.Converters
{
    class ImageToSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Converters normally take care of exceptions.  Otherwise
            // you'll get all sorts of exceptions from common useful
            // XAML which enumerate aggregated objects and their properties.
            // This is because properties often can't be read yet at intermediate stages
            // of binding, etc.
    
            System.Drawing.Image img = value as System.Drawing.Image;
            if (img != null)
            {
                // Any failure while re-encoding or decoding falls through to the null result
                // instead of surfacing in the binding.
                try
                {
                    System.IO.MemoryStream MStrm = new System.IO.MemoryStream();
                    // Re-encodes in the image's own RawFormat, so the bytes match the source
                    // format.
                    img.Save(MStrm, img.RawFormat);
                    // Rewind after Save so BitmapImage decodes from the first byte instead of the
                    // end of the stream.
                    MStrm.Seek(0, System.IO.SeekOrigin.Begin);
                    System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                    image.BeginInit();
                    image.StreamSource = MStrm;
                    image.EndInit();
                    return image;
    
                }
                catch
                {
                }
            }
            // Null both when the value is not a System.Drawing.Image and when conversion threw.
            return null;
        }
    
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: converting back always yields null.
            return null;
        }
    }
}
