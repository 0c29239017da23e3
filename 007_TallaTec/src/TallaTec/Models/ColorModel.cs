using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TallaTec.Models
{
    /// <summary>
    /// The named colours of cards and labels. A colour is stored as one of these names or as
    /// 0xAARRGGBB (labels, imports).
    /// </summary>
    public static class ColorModel
    {
        private static readonly Dictionary<string, uint> COLORS = new Dictionary<string, uint>
        {
            {"red", 0xffe53935}, {"pink", 0xffd81b60}, {"purple", 0xff8e24aa}, {"indigo", 0xff3949ab},
            {"blue", 0xff1e88e5}, {"teal", 0xff00897b}, {"green", 0xff43a047}, {"dark_green", 0xff2e7d32},
            {"yellow", 0xfffdd835}, {"orange", 0xfffb8c00}, {"brown", 0xff6d4c41}, {"gray", 0xff757575},
        };

        public static IEnumerable<string> Names => COLORS.Keys.ToList();

        /// <summary>The ARGB value of a colour name, 0xAARRGGBB or #RRGGBB; null when it is none of these.</summary>
        public static uint? ToArgb(string color)
        {
            if (string.IsNullOrEmpty(color))
            {
                return null;
            }
            if (COLORS.TryGetValue(color, out var argb))
            {
                return argb;
            }

            var hex = color.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? color.Substring(2) : color.StartsWith("#") ? color.Substring(1) : null;
            if (hex != null && (hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out argb))
            {
                return hex.Length == 6 ? argb | 0xff000000 : argb;
            }
            return null;
        }
    }
}
