/*
 * Provides accent-insensitive and case-insensitive substring search by stripping combining marks:
 * text is decomposed to FormD, nonspacing marks are dropped and the rest is recomposed to FormC.
 * EasyIndexOf strips both strings and compares them ignoring case under the current culture, so
 * searching "Café" for "cafe" returns 0.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TallaTec.Support
{
    public static class StringUtils
    {
        public static int EasyIndexOf(this string haystack, string needle)
        {
            return StripAccents(haystack).IndexOf(StripAccents(needle), StringComparison.CurrentCultureIgnoreCase);
        }

        public static string StripAccents(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Text that is already decomposed and has no nonspacing marks has nothing to strip, so
            // the rebuild is skipped.
            if (text.IsNormalized(NormalizationForm.FormD) &&
                !text.Any(ch => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) ==
                    System.Globalization.UnicodeCategory.NonSpacingMark))
            {
                return text;
            }

            string normalizedText = text.Normalize(NormalizationForm.FormD);
            var stringBuilder = new StringBuilder();
            foreach (var ch in normalizedText)
            {
                if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(ch) !=
                    System.Globalization.UnicodeCategory.NonSpacingMark)
                {
                    stringBuilder.Append(ch);
                }
            }

            return stringBuilder.ToString().Normalize(NormalizationForm.FormC);
        }
    }
}
