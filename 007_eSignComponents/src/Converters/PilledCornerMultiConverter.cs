using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace eSign.Components.Converters
{
    // Determines pilled shaped corner from given values
    // There are 2 types of values:
    // + Radius value of double type
    // + Any CornerRadius values of corner which has 0 will be ignored
    public class PilledCornerMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // First check CornerRadius values
            var val = 0d;
            // Order matters: the first CornerRadius with any non-zero corner wins immediately,
            // even if doubles came before it.
            foreach (var obj in values)
            {
                if (obj is CornerRadius)
                {
                    // If any CornerRadius contains corner with non-0 value, then return it
                    var cr = (CornerRadius)obj;
                    if (cr.TopLeft != 0d || cr.TopRight != 0d ||
                        cr.BottomLeft != 0d || cr.BottomRight != 0d) return obj;
                }
                if (obj is double)
                {
                    // This logic is to get min double value
                    var r = (double)obj;
                    // Zero and negative doubles are skipped, so the result is the smallest
                    // positive double, or 0 if none.
                    if (val == 0d)
                    {
                        if (r > 0d) val = r;
                    }
                    else if (r < val && r > 0d) val = r;
                }
            }
            // Half the smallest dimension makes ends round, e.g. doubles 30 and 50 give radius 15.
            return new CornerRadius(val / 2d);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
