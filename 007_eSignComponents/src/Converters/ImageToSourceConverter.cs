using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;

namespace eSign.Components.Converters
{
    public class ImageToSourceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Components' Imaging saves an image with no encoder of its own (drawn in memory) as PNG.
            return Imaging.ImageToImageSource(value as Image);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        #endregion
    }
}
