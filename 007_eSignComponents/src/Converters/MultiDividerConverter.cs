/*
 * Builds a CornerRadius from several bound numbers by dividing the smallest of them by Divisor,
 * which is 2 unless set. It can be written inline in XAML as a markup extension.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace eSign.Components.Converters
{
    public class MultiDividerConverter : MarkupExtension, IMultiValueConverter
    {
        public MultiDividerConverter()
        {
            Divisor = 2d;
        }

        public double Divisor { get; set; }
        
        #region IMultiValueConverter Members
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Null entries count as 0. For example, values 40 and 30 with Divisor 2 give a minimum
            // of 30 and a CornerRadius of 15 on every corner.
            var min = values.Select(x => System.Convert.ToDouble(x ?? 0d)).Min();
            if (min == 0) return new CornerRadius(0);
            return new CornerRadius(min / Divisor);
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion
        #region MarkupExtension
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Because it returns itself, XAML can use the converter inline without a resource
            // entry.
            return this;
        }
        #endregion
    }
}
