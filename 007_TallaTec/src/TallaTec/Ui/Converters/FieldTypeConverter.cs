/*
 * Turns a field's type key into its localized display name, for one-way bindings. The table is
 * built once from the string resources, and keys it does not know display as the "text" type name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TallaTec.Strings;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    public class FieldTypeConverter: IValueConverter
    {
        /// <summary>
        /// Thirteen keys. "text" must stay in the table because Convert falls back to it; without
        /// it, an unknown key would fail at the final lookup.
        /// </summary>
        private static readonly Dictionary<string, string> TYPE_NAMES = new Dictionary<string, string>
        {
            {"login", StringModel.GetString("login_type")},
            {"password", StringModel.GetString("password_type")},
            {"one_time_password", StringModel.GetString("one_time_password_type")},
            {"expiry", StringModel.GetString("expiry_type")},
            {"pin", StringModel.GetString("pin_type")},
            {"text", StringModel.GetString("text_type")},
            {"number", StringModel.GetString("number_type")},
            {"date", StringModel.GetString("date_type")},
            {"website", StringModel.GetString("website_type")},
            {"phone", StringModel.GetString("phone_type")},
            {"email", StringModel.GetString("email_type")},
            {"secret", StringModel.GetString("secret_type")},
            {"application", StringModel.GetString("application_type")},
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null type is not a string, so it throws here rather than falling back to "text".
            if (!(value is string))
            {
                throw new InvalidOperationException("Source must be string");
            }

            var type = (string) value;

            if (!TYPE_NAMES.ContainsKey(type))
            {
                type = "text";
            }

            return TYPE_NAMES[type];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes from the target are ignored.
            return DependencyProperty.UnsetValue;
        }
    }

 }
