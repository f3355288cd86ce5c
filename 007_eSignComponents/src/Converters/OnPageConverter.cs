using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using eSign.Components.Vms;
using eSign.Core.Pdf;

namespace eSign.Components.Converters
{
    /// <summary>
    /// Keeps the items of values[0] that sit on the one-based page values[1]: notes by their Page,
    /// signing tasks by their placement's Page. Tasks without a placement are on no page.
    /// </summary>
    public class OnPageConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(values[0] is IEnumerable items) || !(values[1] is int page)) return null;
            return items.Cast<object>().Where(x => GetPage(x) == page).ToList();
        }

        private static int? GetPage(object item)
        {
            if (item is PdfAnnotation annotation) return annotation.Page;
            if (item is Step step && step.Tag is SignTaskOptionsVM options) return options.SignaturePlacement?.Page;
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
