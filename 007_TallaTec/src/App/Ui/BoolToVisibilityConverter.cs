/*
 * Turns several bound values into one Visibility. The values are ANDed together, the converter
 * parameter can invert the result, and then true becomes Visible and false becomes Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class BoolToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            var result = true;

            // Null and DependencyProperty.UnsetValue become a null bool? and count as false. Any
            // other non-bool value throws, and the message names its index. For example, [true,
            // null] gives false and so Collapsed, while an empty array leaves the result true and
            // gives Visible.
            for (var i = 0; i < value.Length; i++)
            {
                var v = value[i];
                if (v is bool)
                    result = result && (bool) v;
                else if (v is bool? || v == null || v == DependencyProperty.UnsetValue)
                {
                    var nullable = v as bool?;
                    result = result && nullable.GetValueOrDefault();
                }
                else
                {
                    throw new InvalidOperationException(string.Format(StringTable.Get(-30535706), i));
                }
            }

            // A parameter equal to this table string flips the result, so the same [true, null]
            // example then yields Visible.
            if (parameter as string == StringTable.Get(-30535987))
                result = !result;

            return result ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Conversion runs one way only; every target gets UnsetValue back.
            var array = new object[targetTypes.Length];
            for (var i = 0; i < array.Length; i++) array[i] = DependencyProperty.UnsetValue;
            return array;
        }
    }
}
