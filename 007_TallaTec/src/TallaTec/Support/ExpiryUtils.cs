using System;
using System.Globalization;

namespace TallaTec.Support
{
    public static class ExpiryUtils
    {
        private static readonly string[] DATE_FORMATS = {"d", "yyyy-MM-dd", "dd.MM.yyyy", "MM/dd/yyyy", "dd/MM/yyyy"};

        /// <summary>
        /// The end of the last day a card or document is valid: "MM/YY" and "MM/YYYY" give the end of
        /// that month, a full date gives the end of that day; null for anything else.
        /// </summary>
        public static DateTime? GetExpiryDate(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var match = RegexUtils.CC_EXP_REGEX.Match(value.Trim());
            if (match.Success)
            {
                var month = int.Parse(match.Groups[1].Value);
                var year = int.Parse(match.Groups[2].Value);
                if (year < 100)
                {
                    year += 2000;
                }
                return new DateTime(year, month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1).AddTicks(-1);
            }

            if (DateTime.TryParseExact(value.Trim(), DATE_FORMATS, CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var date) ||
                DateTime.TryParse(value.Trim(), CultureInfo.CurrentCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out date))
            {
                return date.Date.AddDays(1).AddTicks(-1);
            }

            return null;
        }
    }
}
