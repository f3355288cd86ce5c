/*
 * Returns a child from a bound element's visual tree. A Type parameter starts a depth-first search
 * for the first descendant of exactly that type. Any other parameter is read as the index of a
 * direct child, with zero as the default.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace eSign.Components.Converters
{
    public class GetVisualChildConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var depObj = value as DependencyObject;
            if (depObj == null) return null;

            var type = parameter as Type;
            if (type != null) return GetChildOfType(depObj, type);

            // A parameter that is neither a Type nor an int selects the first direct child.
            var index = parameter is int ? (int)parameter : 0;
            return VisualTreeHelper.GetChild(depObj, index);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        private static DependencyObject GetChildOfType(DependencyObject depObj, Type t)
        {
            if (depObj == null) return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);
                // Matching uses exact type equality, so derived types don't match, and each
                // child's whole subtree is searched before its next sibling.
                var result = child.GetType() == t ? child : GetChildOfType(child, t);
                if (result != null) return result;
            }
            return null;
        }
    }
}
