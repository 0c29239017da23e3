/*
 * Shows an element only when all its bound bool values are true. With "Invert" the element is
 * collapsed in that case instead.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    public class VisibilityMultiConverter: IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Starting at true makes an empty values array visible, or collapsed with "Invert".
            bool bRes = true;
            for (int i = 0; i < values.Length; i++)
            {
                object value = values[i];
                if (value is bool)
                {
                    // Every value is still type-checked after one is false, so a non-bool anywhere
                    // throws with its index in the message.
                    bRes = bRes && ((bool) value);
                }
                else if (value is bool?)
                {
                    bool? bVal = (bool?) value;
                    bRes = bRes && ((bool) bVal);
                }
                else
                {
                    throw new InvalidOperationException(string.Format("Value #{0} must be bool", i));
                }
            }
            if ((parameter as string) == "Invert")
            {
                bRes = !bRes;
            }
            return bRes ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One unset value per target keeps the array length matched to the bindings.
            object[] results = new object[targetTypes.Length];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = DependencyProperty.UnsetValue;
            }
            return results;
        }
    }
}
