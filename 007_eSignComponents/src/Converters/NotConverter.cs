using System;
using System.Globalization;
using System.Windows.Data;

namespace eSign.Components.Converters
{
    // For getting argument in xaml, please use negative word, ie: IsNot, NotThis, etc.
    // Then, call using !, e.g: !IsNot
    public class NotConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return PerformConvert(value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return PerformConvert(value);
        }

        private object PerformConvert(object value)
        {
            // Non-bool values pass through unchanged in both directions.
            return value != null && value is bool ? !(bool) value : value;
        }
        #endregion
    }
}
