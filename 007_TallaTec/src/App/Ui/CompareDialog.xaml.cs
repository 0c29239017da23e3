/*
 * Shows a read-only dump of status lines, each prefixed with a fixed string and ending in a
 * newline, and makes one more call on the same status object when the window closes.
 */
using System;
using System.Text;
using System.Windows;

namespace App.Ui
{
    public sealed partial class DiagnosticsWindow : Window
    {
        public string LogText { get; set; }

        public DiagnosticsWindow()
        {
            Log.aty();

            InitializeComponent();
            // LogText raises no change notification, so it has to be filled before DataContext is
            // set; the binding reads it once at that moment.
            LoadLog();
            DataContext = this;
        }

        private void LoadLog()
        {
            Log.aty();

            StringBuilder builder = new StringBuilder();

            foreach (string line in ProStatus.adw().eil())
            {
                builder.Append(StringTable.ano(-30454146)).Append(line).Append('\n');
            }
            LogText = builder.ToString();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.aty();

            base.OnSourceInitialized(e);
            WindowHelper.bdn(this);
        }

        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Log.aty();

            // Runs on every close, whether from the button or the window frame, because it hangs
            // off Closing.
            ProStatus.adw().adx();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            Close();
        }
    }
}
