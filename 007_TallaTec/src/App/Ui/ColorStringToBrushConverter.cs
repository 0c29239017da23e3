/*
 * Turns a color string from a binding into a new SolidColorBrush via ColorParser, and any
 * non-string value, null included, throws. ConvertBack returns DependencyProperty.UnsetValue, so
 * the binding never writes a value back to its source.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace App.Ui
{
    public sealed class ColorStringToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                throw new InvalidOperationException(StringTable.Get(-30536491));
            }
            return new SolidColorBrush(ColorParser.Parse((string)value));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
