/*
 * Converts boolean binding values and inverts them only when the converter parameter equals one
 * string-table entry; with any other parameter, values pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class InverseBoolConverter2 : IValueConverter
    {
        public InverseBoolConverter2() { }

        /// <summary>
        /// Null becomes false and any non-boolean value throws. Example: true with the matching
        /// parameter yields false, and with any other parameter it yields true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result;
            if (null == value)
            {
                result = false;
            }
            else if (value is bool)
            {
                result = (bool)value;
            }
            else if (value is bool?)
            {
                result = ((bool?)value).GetValueOrDefault();
            }
            else
            {
                throw new InvalidOperationException(StringTable.ano(-30536191));
            }

            if (parameter as string == StringTable.ano(-30535987))
            {
                result = !result;
            }

            return result;
        }

        /// <summary>
        /// Anything that is not a bool is read as false before the optional inversion, so null with
        /// the matching parameter comes back as true.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = false;
            if (value is bool)
            {
                result = (bool)value;
            }

            if (parameter as string == StringTable.ano(-30535987))
            {
                result = !result;
            }

            return result;
        }
    }
}
