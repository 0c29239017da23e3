/*
 * Converts a boxed bool, or null, to a bool for binding and maps it back the same way. The
 * "Invert" parameter flips the result in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    public class NullableBoolConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool bRes;
            // Null counts as false before inversion, so with "Invert" a null source yields true.
            if (value == null)
            {
                bRes = false;
            }
            else if (value is bool)
            {
                bRes = (bool) value;
            }
            else if (value is bool?)
            {
                bool? bVal = (bool?) value;
                bRes = (bool) bVal;
            }
            else
            {
                // Any other type, such as the string "true", is rejected rather than parsed.
                throw new InvalidOperationException("Value must be bool(?)");
            }
            if ((parameter as string) == "Invert")
            {
                bRes = !bRes;
            }
            return bRes;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool values coming back from the target default to false, which "Invert" then
            // turns into true.
            bool bRes = false;
            if (value is bool)
            {
                bRes = (bool) value;
            }
            if ((parameter as string) == "Invert")
            {
                bRes = !bRes;
            }
            return bRes;
        }
    }
}
