/*
 * One-way binding converter that parses a color string into a new SolidColorBrush through
 * ColorParser.aqr.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace App.Ui
{
    public sealed class StringToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is allowed and handled below; a non-null value of any other type throws.
            if (value != null && !(value is string))
            {
                throw new InvalidOperationException(StringTable.ano(-30536491));
            }

            if (!string.IsNullOrEmpty((string)value))
            {
                return new SolidColorBrush(ColorParser.aqr((string)value));
            }

            // Null and empty strings both fall back to the fixed default color string from the
            // string table.
            return new SolidColorBrush(ColorParser.aqr(StringTable.ano(-30535976)));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
