/*
 * Support panel that offers an update-check dialog and a store link; its CanGoWindows10 property
 * mirrors whether the app is a store app.
 */
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed partial class SupportPanel : UserControl
    {
        private bool canGoWindows10;

        public SupportPanel()
        {
            Log.Trace();

            // Set before InitializeComponent so bindings read the final value; the property raises
            // no change notification and is set only here.
            CanGoWindows10 = SystemInfo.IsStoreApp();

            InitializeComponent();
        }

        public bool CanGoWindows10
        {
            get { return canGoWindows10; }
            private set { canGoWindows10 = value; }
        }

        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace();

            var dlg = new UpdateWindow(true);
            dlg.Owner = Window.GetWindow(this);
            dlg.ShowDialog();
        }

        private void StoreButton_Click(object sender, RoutedEventArgs e)
        {
            Log.Trace();

            SystemInfo.OpenStore();
        }
        }
}
