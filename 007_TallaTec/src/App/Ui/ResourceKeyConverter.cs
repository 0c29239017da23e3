/*
 * Turns error keys, strings that start with "!", into localized messages for bindings. The table
 * is filled by a static initializer, so each message is fetched once, when the type is first used.
 * Conversion runs one way only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class ResourceKeyConverter : IValueConverter
    {
        /// <summary>
        /// Several keys share one message, e.g. both connection-lost keys map to the same
        /// database-lost text.
        /// </summary>
        private static readonly Dictionary<string, string> mappingDictionary = new Dictionary<string, string>
        {
            { "!connection_to_dropbox_to_perform_this_action_is_lost", Localizer.GetString("ERROR_DATABASE_LOST") },
            { "!connection_to_dropbox_to_fetch_database_list_is_lost", Localizer.GetString("ERROR_DATABASE_LOST") },
            { "!not_found", Localizer.GetString("ERROR_DATABASE_NOT_FOUND") },
            { "!http_timeout", Localizer.GetString("ERROR_HTTP_TIMEOUT") },
            { "!connection_failure", Localizer.GetString("NETWORK_ERROR") },
            { "!access_denied", Localizer.GetString("STR_ACCESS_DENIED") },
            { "!access_error", Localizer.GetString("STR_ACCESS_DENIED") },
            { "!service_unavailable", Localizer.GetString("NO_CLOUD") },
            { "!database_on_dropbox_is_older_then_the_current_one", Localizer.GetString("ERROR_DATABASE_IS_OLDER") },
            { "!time_out", Localizer.GetString("TIME_OUT") },
            { "!data_packet_corrupt_occurred_while_transmitting_data", Localizer.GetString("ERROR_DATA_CORRUPT") },
            { "!something_is_wrong_on_dropbox", Localizer.GetString("ERROR_SOMETHING_WRONG") },
            { "!request_header_is_invalid_some_problems_inside_program", Localizer.GetString("ERROR_REQUEST_INVALID") },
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and non-string values throw rather than convert.
            if (!(value is string))
            {
                throw new InvalidOperationException("Is not a correct value!");
            }

            var sour = (string)value;
            if (!mappingDictionary.ContainsKey(sour))
            {
                // Any unknown key falls back to the access-denied message instead of failing.
                sour = "!access_denied";
            }

            return mappingDictionary[sour];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning UnsetValue means a two-way binding never writes a value back.
            return DependencyProperty.UnsetValue;
        }
    }
}
