using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace TallaTec.Support
{
    /// <summary>Gives a window the colours of the theme in use (Settings.Theme), its title bar included.</summary>
    public static class ThemeUtils
    {
        private const int DWMWA_USE_IMMERSIVE_DARK_MODE = 20;

        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

        public static void OnWindowLoaded(Window window)
        {
            var converter = new BrushConverter();
            var dark = ColorUtils.PrimaryText() == "#FFFFFFFF";
            window.Foreground = (Brush) converter.ConvertFromString(ColorUtils.PrimaryText());
            window.Background = (Brush) converter.ConvertFromString(dark ? "#FF202124" : "#FFFFFFFF");

            try
            {
                var value = dark ? 1 : 0;
                DwmSetWindowAttribute(new WindowInteropHelper(window).Handle, DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, sizeof(int));
            }
            catch (Exception e)
            {
                // Windows before 10 has no dark title bars.
                D.Error(e);
            }
        }
    }
}
