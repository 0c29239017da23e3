using System.Windows;
using System.Windows.Controls;
using Theme.WPF.Themes;
using TallaTec.Properties;

namespace TallaTec.Ui.Options
{
    /// <summary>The appearance tab: the theme (Settings.Theme) and the lock screen's texture.</summary>
    public partial class AppearanceControl : UserControl
    {
        public bool IsDarkTheme
        {
            get => Settings.Default.Theme == (int) ThemeType.SoftDark;
            set
            {
                Settings.Default.Theme = (int) (value ? ThemeType.SoftDark : ThemeType.LightTheme);
                Settings.Default.Save();
            }
        }

        public AppearanceControl()
        {
            D.Func();
            DataContext = this;
            InitializeComponent();
        }

        private void OnSelectTextureButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var dialog = new SelectTextureDialog {TextureIndex = Settings.Default.LockScreenTexture, Owner = Window.GetWindow(this)};
            if (dialog.ShowDialog() == true)
            {
                Settings.Default.LockScreenTexture = dialog.TextureIndex;
                Settings.Default.Save();
            }
        }
    }
}
