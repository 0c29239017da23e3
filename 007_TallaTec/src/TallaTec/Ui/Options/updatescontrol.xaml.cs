/*
 * Options panel for updates: one button opens the update-check dialog owned by the current window,
 * and another starts the Windows 10 move through GoWindows10Model.
 */
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;
using TallaTec.Support;
using TallaTec.Ui.Dialogs;

namespace TallaTec.Ui.Options
{
    public partial class UpdatesControl : UserControl
    {
        public bool CanGoWindows10 { get; private set; }

        public UpdatesControl()
        {
            D.Func();
            // Checked only once, at construction, so the bound value is not refreshed while the
            // panel stays open.
            CanGoWindows10 = GoWindows10Model.CanGo();
            InitializeComponent();
        }

        private void OnCheckForUpdatesButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var dialog = new CheckForUpdatesDialog(true) {Owner = Window.GetWindow(this)};
            dialog.ShowDialog();
        }

        private void OnGoWindows10ButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            GoWindows10Model.Go();
        }
    }
}
