/*
 * Maps an integer binding to a bool that is true when the value equals the converter parameter,
 * and maps true back to that parameter. This pattern fits radio-button style selection of one
 * value.
 */
using System;
using System.Windows;

namespace App.Ui
{
    public sealed class IntEqualsConverter: System.Windows.Data.IValueConverter
    {
        public IntEqualsConverter()
        {
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Int32))
            {
                throw new InvalidOperationException(StringTable.ano(-30536163));
            }
            // The parameter must be a string that parses as a 16-bit integer; null or out-of-range
            // text throws. Example: value 3 with parameter "3" gives true.
            var expected = Int16.Parse(parameter as string);
            return (int)value == expected;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(bool)value)
            {
                // UnsetValue makes the binding skip the write, so unchecking never changes the
                // source; only the checked option pushes its number.
                return DependencyProperty.UnsetValue;
            }
            return Int16.Parse(parameter as string);
        }

        #endregion
    }
}
