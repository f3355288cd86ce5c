using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace eSign.Components.Converters
{
    /// <summary>
    /// A note's font size in points to its line height on screen: 1.2 times the size, in 96 per
    /// inch units, so 15 pt lines are 24 apart.
    /// </summary>
    public class AnnotationLineHeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Dpis.Convert(System.Convert.ToDouble(value) * 1.2, Dpis.Document, Dpis.Screen);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
