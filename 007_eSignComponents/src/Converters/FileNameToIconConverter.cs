/*
 * Maps a file name to a bitmap icon from the eSign.Components assembly's Resources folder, chosen
 * by the name's extension; converting back is not supported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace eSign.Components.Converters
{
    public class FileNameToIconConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var name = (string)value;
            // Extension matching ignores case, so "Report.PDF" gives ".pdf" and pdf.png; a null or
            // empty name gives an empty extension and falls through to file.png.
            var ext = (string.IsNullOrEmpty(name) ? string.Empty : Path.GetExtension(name)).ToLower();

            string iconName;
            switch (ext)
            {
                case ".pdf":
                    iconName = "pdf.png";
                    break;
                case ".doc":
                case ".docx":
                    iconName = "doc.png";
                    break;
                case ".xls":
                case ".xlsx":
                    iconName = "xsl.png";
                    break;
                default:
                    iconName = "file.png";
                    break;
            }

            // The pack URI loads the icon from the component assembly, e.g. ".docx" loads
            // Resources/doc.png.
            return new BitmapImage(new Uri("pack://application:,,,/eSign.Components;component/Resources/" + iconName));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
