using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace eSign.Components.Converters
{
    public class TextAlignConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((Core.Pdf.TextAlignment)value).ToUiTextAlign();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public static class TextAlignmentExtensions
    {
        /// <summary>
        /// A note's alignment to the WPF text alignment of the same name.
        /// </summary>
        public static System.Windows.TextAlignment ToUiTextAlign(this Core.Pdf.TextAlignment alignment)
        {
            switch (alignment)
            {
                case Core.Pdf.TextAlignment.Right:
                    return System.Windows.TextAlignment.Right;
                case Core.Pdf.TextAlignment.Center:
                    return System.Windows.TextAlignment.Center;
                case Core.Pdf.TextAlignment.Justify:
                    return System.Windows.TextAlignment.Justify;
                default:
                    return System.Windows.TextAlignment.Left;
            }
        }
    }
}
