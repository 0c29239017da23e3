/*
 * Extension helpers for WPF images and button text.
 */
using System.Windows;
using System.Windows.Controls;

namespace TallaTec
{
    internal static class Util
    {
        internal static System.Windows.Media.ImageSource ToImageSource(
            this System.Drawing.Icon icon)
        {
            // Converts through the icon's handle, and Int32Rect.Empty takes the whole icon.
            return System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
        }

        internal static string TryAddKeyboardAccellerator(this string input)
        {
            // "Save" becomes "_Save", making S the access key, while "Sa_ve" is left unchanged.
            return input.Contains("_") ? input : "_" + input;
        }
    }
}
