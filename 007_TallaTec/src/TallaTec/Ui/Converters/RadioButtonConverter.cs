/*
 * Binds a group of radio buttons to one integer setting, with each button's parameter holding the
 * number it stands for.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    public class RadioButtonConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int))
            {
                throw new InvalidOperationException("Source must be int");
            }
            // The parameter is parsed as a 16-bit integer: "2" checks the button when the source
            // is 2.
            int pvalue = Int16.Parse(parameter as string);
            return (int)value == pvalue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!((bool) value))
            {
                // Unchecking a button leaves the source as it is, so only the newly checked button
                // writes its number.
                return DependencyProperty.UnsetValue;
            }
            return Int16.Parse(parameter as string);
        }
    }
}
