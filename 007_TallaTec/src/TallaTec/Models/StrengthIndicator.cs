using System;
using TallaTec.Strings;

namespace TallaTec.Models
{
    /// <summary>
    /// Shows how long a password would hold out against an attacker, from the seconds that
    /// PasswordStrengthModel estimates: in minutes, hours, days, months or years, rounded up.
    /// </summary>
    public static class StrengthIndicator
    {
        private const float MINUTE = 60;
        private const float HOUR = MINUTE * 60;
        private const float DAY = HOUR * 24;
        private const float MONTH = DAY * 31;
        private const float YEAR = MONTH * 12;
        private const float CENTURY = YEAR * 100;

        public static string GetCrackTime(float seconds)
        {
            if (seconds < MINUTE)
            {
                return StringModel.GetString("less_than_minute_text");
            }

            if (seconds >= CENTURY)
            {
                return StringModel.GetString("centuries_text");
            }

            if (seconds < HOUR)
            {
                return Format(seconds, MINUTE, "minutes_text");
            }

            if (seconds < DAY)
            {
                return Format(seconds, HOUR, "hours_text");
            }

            if (seconds < MONTH)
            {
                return Format(seconds, DAY, "days_text");
            }

            return seconds < YEAR ? Format(seconds, MONTH, "months_text") : Format(seconds, YEAR, "years_text");
        }

        private static string Format(float seconds, float unit, string unitKey)
        {
            return $"{Math.Ceiling(seconds / unit)} {StringModel.GetString(unitKey)}";
        }
    }
}
