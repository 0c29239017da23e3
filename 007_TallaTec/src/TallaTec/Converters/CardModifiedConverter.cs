/*
 * Turns a card's modification time, stored as milliseconds since the Unix epoch in UTC, into a
 * localized "modified" caption shown in local time.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TallaTec.Strings;

namespace TallaTec.Converters
{
    class CardModifiedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is long))
            {
                throw new InvalidOperationException("Source must be long");
            }

            var msSince1970 = (long) value;
            // Zero is treated as no timestamp and yields an empty caption instead of a 1970 date.
            if (msSince1970 == 0)
            {
                return "";
            }
            // Example: 86400000 ms gives 1970-01-02 00:00 UTC. That value is converted to local
            // time and formatted with the short "g" pattern of the current thread culture, not the
            // culture argument.
            var utcDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds(msSince1970);
            return StringModel.GetString("modified_text") + " " + utcDateTime.ToLocalTime().ToString("g");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
