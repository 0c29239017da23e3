/*
 * Formats a field's value for display. A 16-character value that matches the number pattern is
 * split into four groups of four, unless the app setting puts the layout right to left. Every
 * other value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TallaTec.Database.Xml;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Converters
{
    internal class FieldValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Value is single field
            if (!(value is XField))
            {
                // A null value also ends here, since null is not an XField.
                throw new InvalidOperationException("Source must be XField");
            }

            var field = (XField) value;

            if (IsCreditCardNumber(field.Value))
            {
                return FormatCreditCardNumber(field.Value);
            }

            return field.Value;
        }

        private static bool IsCreditCardNumber(string value)
        {
            return (value.Length == 16) && (RegexUtils.NumberRegex.IsMatch(value));
        }

        private static string FormatCreditCardNumber(string number)
        {
            if (Settings.Default.FlowDirection == "RightToLeft")
            {
                return number;
            }
            // The fixed offsets rely on the length of 16 checked in IsCreditCardNumber, e.g.
            // 1234567812345678 becomes "1234 5678 1234 5678".
            return number.Substring(0, 4) + " " + number.Substring(4, 4) + " " + number.Substring(8, 4) + " " +
                   number.Substring(12, 4);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
