/*
 * Turns a VerticalAlign value into a bool that is true only for Bottom, and turns true back into
 * Bottom.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using eSign.Core.Signatures;

namespace eSign.Components.Converters
{
    public class IsAlignBottomConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && (VerticalAlign)value == VerticalAlign.Bottom;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // False names no single alignment, so Binding.DoNothing leaves the source as it is.
            if (!(bool)value) return Binding.DoNothing;
            return VerticalAlign.Bottom;
        }

        #endregion
    }
}
