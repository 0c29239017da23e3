/*
 * Translates between autofill hint keys such as "cc-number" and their localized labels, in both
 * directions, using one static table. Values lists the labels for a picker. Convert turns a stored
 * key into its label, and ConvertBack recovers the key from the label the user picked.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TallaTec.Strings;

namespace TallaTec.Ui.Converters
{
    public class AutofillConverter : IValueConverter
    {
        public List<string> Values { get; private set; }

        public AutofillConverter()
        {
            // The static table is initialized before any instance is built, so this new list holds
            // all twelve labels; changing the list does not change the table.
            Values = new List<string>(AUTOFILL_VALUES.Values);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                throw new InvalidOperationException("Source must be string");
            }

            var autofill = (string) value;
            // Unknown keys show the "off" label instead of throwing, so "cc-zip" displays the same
            // text as "off".
            if (!AUTOFILL_VALUES.ContainsKey(autofill))
            {
                autofill = "off";
            }

            return AUTOFILL_VALUES[autofill];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                // The reverse lookup is a linear scan. If two keys shared a label, the one the
                // dictionary enumerates first would win. A label not in the table is passed back
                // unchanged, as if it were a key.
                foreach (var key in AUTOFILL_VALUES.Keys)
                {
                    if (AUTOFILL_VALUES[key] == (string) value)
                    {
                        return key;
                    }
                }

                return (string) value;
            }

            // Non-string input, including null, leaves the bound property untouched.
            return DependencyProperty.UnsetValue;
        }

        private static readonly Dictionary<string, string> AUTOFILL_VALUES = new Dictionary<string, string>
        {
            {"username", StringModel.GetString("username_autofill")},
            {"current-password", StringModel.GetString("password_autofill")},
            {"url", StringModel.GetString("url_autofill")},
            {"one-time-code", StringModel.GetString("one_time_code_autofill")},
            {"cc-name", StringModel.GetString("cc_name_autofill")},
            {"cc-number", StringModel.GetString("cc_number_autofill")},
            {"cc-exp", StringModel.GetString("cc_exp_autofill")},
            {"cc-exp-month", StringModel.GetString("cc_exp_month_autofill")},
            {"cc-exp-year", StringModel.GetString("cc_exp_year_autofill")},
            {"cc-csc", StringModel.GetString("cc_csc_autofill")},
            {"extra", StringModel.GetString("extra_autofill")},
            {"off", StringModel.GetString("off_autofill")}
        };
    }
}
