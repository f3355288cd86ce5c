using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace eSign.Components.Converters
{
    /// <summary>
    /// A note's size in PDF points (72 per inch) to screen units (96 per inch) and back, so a
    /// resized note writes its points back: 72 pt shows as 96.
    /// </summary>
    public class DocToScreenDimensionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Dpis.Convert(System.Convert.ToDouble(value), Dpis.Document, Dpis.Screen);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Dpis.Convert(System.Convert.ToDouble(value), Dpis.Screen, Dpis.Document);
        }
    }
}
