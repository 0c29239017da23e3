/*
 * Lists the two theme choices, a soft dark one and a light one.
 */
using System.Windows;

namespace Theme.WPF.Themes
{
    public enum ThemeType
    {
        SoftDark,
        LightTheme
    }
}
