/*
 * Supplies WPF binding converters that turn enum values into booleans or display text, zero-based
 * indexes into one-based strings, and a LibESign.VerticalAlign value into a checked state for top
 * or bottom. Every converter here is stateless. The alignment converters write a value back only
 * when the bound control becomes true.
 */
using System;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System.Windows.Markup;
using System.ComponentModel;

namespace AlraLia.ViewModels.Converters
{
    /// <summary>
    /// Lets several controls share one enum property, where each control's converter parameter
    /// names the value it stands for.
    /// </summary>
    public class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Equals is called on the bound value, so the source must not be null. The result is
            // true only for the control whose parameter matches.
            return value.Equals(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a true value writes the parameter back. False or null returns null.
            if (true.Equals(value))
                return parameter;
            return null;
        }
    }


    public class EnumDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Uses the member name when the field has no DescriptionAttribute; otherwise its
        /// Description.
        /// </summary>
        private string GetEnumDescription(Enum enumObj)
        {
            // The enum member is found as a field by its name, because that field is where any
            // DescriptionAttribute is declared.
            FieldInfo fieldInfo = enumObj.GetType().GetField(enumObj.ToString());
            object[] attribArray = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attribArray.Length == 0)
            {
                return enumObj.ToString();
            }
            else
            {
                DescriptionAttribute attrib = attribArray[0] as DescriptionAttribute;
                return attrib.Description;
            }
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return GetEnumDescription((Enum)value);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Text is never mapped back to an enum member; any edit yields an empty string.
            return string.Empty;
        }
    }

    class IndexDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return null;

            // Shifts to one-based display, so index 0 shows "1" and index 4 shows "5".
            return ((int)value + 1).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Reverses the shift, so "3" becomes 2. Unparsable text or a null value is caught
                // and gives 0.
                return int.Parse((string)value) - 1;
            }
            catch
            {
                return 0;
            }
        }
    }
    public class IsAlignBottomConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False for null or for any alignment other than Bottom.
            return value != null && (LibESign.VerticalAlign)value == LibESign.VerticalAlign.Bottom;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unchecking leaves the source unchanged through Binding.DoNothing; only checking
            // writes Bottom.
            if (!(bool)value) return System.Windows.Data.Binding.DoNothing;
            return  LibESign.VerticalAlign.Bottom;
        }
    }

    public class IsAlignTopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && (LibESign.VerticalAlign)value == LibESign.VerticalAlign.Top;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Same rule as the bottom converter: Top is written only when the box is checked.
            if (!(bool)value) return System.Windows.Data.Binding.DoNothing;
            return LibESign.VerticalAlign.Top;
        }
    }
}
