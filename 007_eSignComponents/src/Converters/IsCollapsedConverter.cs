/*
 * Maps a bool to Visibility, with true giving Collapsed and false giving Visible. A converter
 * parameter of boolean true reverses this mapping in both directions.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace eSign.Components.Converters
{
    class IsCollapsedConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object revert, CultureInfo culture)
        {
            return revert != null && revert is bool && (bool) revert
                ? ((bool) value
                    ? Visibility.Visible
                    : Visibility.Collapsed)
                : ((bool) value
                    ? Visibility.Collapsed
                    : Visibility.Visible);
        }
        public object ConvertBack(object value, Type targetType, object revert, CultureInfo culture)
        {
            // Only Collapsed counts as true here; Visible and Hidden both give false before the
            // optional reversal.
            var val = Equals(value, Visibility.Collapsed);
            return revert != null && revert is bool && (bool) revert
                ? !val
                : val;
        }
        #endregion
    }
}
