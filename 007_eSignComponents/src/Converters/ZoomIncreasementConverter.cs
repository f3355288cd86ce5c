/*
 * Maps a zoom percentage to a linear step around 0 and back again, with 100 giving 0. Above 100,
 * each further 100 percent adds 1. Below 100, the step is 1 - 100/percent, so 50 gives -1 and 25
 * gives -3.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace eSign.Components.Converters
{
    class ZoomIncreasementConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            /*
             * 50 = -1 = (-(100 / 50)) + 1  
             * 100 = 0 = (100 - 100) / 100
             * 200 = 1 = (200 - 100) / 100
             */
            var dbl = (double) value;
            return dbl == 100
                ? 0
                : (dbl < 100
                    ? -(100/dbl) + 1
                    : (dbl - 100)/100);
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            /*
             * -1 = 50 = 100 / (Abs(-1) + 1) 
             *  0 = 100 = 100 * (0 + 1)
             *  1 = 200 = 100 * (1 + 1)
             */
            var dbl = (double) value;
            // The inverse undoes both branches: for example, -3 gives 100/(3+1) = 25 and 2 gives
            // 100*(2+1) = 300.
            return dbl == 0 ? 100 : (dbl < 0 ? 100 / (Math.Abs(dbl) + 1) : 100 * (dbl + 1));
        }
        #endregion
    }
}
