/*
 * Offers two actions: a modal update-check dialog owned by the hosting window, and the move to the
 * store edition handled by GoWindows10Model.
 */
using TallaTec.Models;
using System.Windows;
using System.Windows.Controls;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for UpdatesControl.xaml
    /// </summary>
    public partial class UpdatesControl : UserControl
    {
        public bool CanGoWindows10
        {
            get;
            private set;
        }

        public UpdatesControl()
        {
            D.Func();
            // Set once, before InitializeComponent and with no change notification, so XAML
            // bindings see the value when they first read it.
            CanGoWindows10 = GoWindows10Model.CanGo();

            InitializeComponent();
        }

        private void OnCheckForUpdatesButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var dialog = new CheckForUpdatesDialog(true)
            {
                Owner = Window.GetWindow(this)
            };

            // Blocks until the dialog closes, and its result is not used.
            dialog.ShowDialog();
        }

        private void OnGoWindows10ButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            GoWindows10Model.Go();
        }
    }
}
