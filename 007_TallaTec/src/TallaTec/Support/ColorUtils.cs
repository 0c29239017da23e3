using Theme.WPF.Themes;
using TallaTec.Properties;

namespace TallaTec.Support
{
    /// <summary>Text colours of the theme in use (Settings.Theme), as colour strings for bindings.</summary>
    public static class ColorUtils
    {
        private static bool IsDark => Settings.Default.Theme == (int) ThemeType.SoftDark;

        public static string PrimaryText() => IsDark ? "#FFFFFFFF" : "#DE000000";

        public static string Warning() => IsDark ? "#FFFF8A80" : "#FFD32F2F";
    }
}
