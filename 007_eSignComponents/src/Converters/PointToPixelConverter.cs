/*
 * Converts a length between document points and screen pixels through Dpis.Convert. It goes from
 * Document to Screen on the way in and from Screen to Document on the way back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace eSign.Components.Converters
{
    class PointToPixelConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = 0.0;
            // Only double, float and int values are read; any other value, null included, is
            // converted as 0.
            if (value is double) val = (double)value;
            else if (value is float) val = (float)value;
            else if (value is int) val = (int)value;
            return Dpis.Convert(val, Dpis.Document, Dpis.Screen);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var val = 0.0;
            if (value is double) val = (double)value;
            else if (value is float) val = (float)value;
            else if (value is int) val = (int)value;
            return Dpis.Convert(val, Dpis.Screen, Dpis.Document);
        }
        #endregion
    }
}
