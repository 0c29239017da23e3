/*
 * Code-behind for a dialog that only shows its XAML content: it hides minimize and maximize once
 * the window source exists, applies the theme on load, and closes from its close button.
 */
using System;
using System.Windows;
using TallaTec.Support;

namespace TallaTec.Ui.Dialogs
{
    public partial class MigrateGen1Dialog
    {
        public MigrateGen1Dialog()
        {
            D.Func();
            InitializeComponent();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        private void OnCloseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            Close();
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            ThemeUtils.OnWindowLoaded(this);
        }
    }
}
