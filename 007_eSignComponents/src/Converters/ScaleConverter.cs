/*
 * Multiplies a double by the converter parameter and divides by it on the way back, so one
 * parameter scales a value in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace eSign.Components.Converters
{
    public class ScaleConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertInner(value, parameter, false);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertInner(value, parameter, true);
        }

        private object ConvertInner(object value, object parameter, bool revert)
        {
            if (value != null && value is double)
            {
                var val = (double) value;
                // The value stays unscaled when the parameter is null or is neither a double nor
                // an int. Values that are not doubles pass through unchanged.
                if (parameter == null) return val;
                if (parameter is double)
                {
                    var number = (double) parameter;
                    val *= revert ? 1/number : number;
                }
                else if (parameter is int)
                {
                    var number = (int) parameter;
                    // The cast to double avoids integer division in 1/number. For example, a
                    // parameter of 4 turns 10 into 40 and turns 40 back into 10.
                    val *= revert ? (double) 1/number : number;
                }
                return val;
            }
            return value;
        }
        #endregion
    }
}
