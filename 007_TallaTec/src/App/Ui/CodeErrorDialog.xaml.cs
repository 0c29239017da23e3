/*
 * Shows an image held as raw bytes and lets the user save those bytes to a file. A successful save
 * asks whether to open the folder the file went to, and any failure during the save or that
 * follow-up is logged and shown in a warning box instead of escaping the click handler.
 */
using System;
using System.Windows;

namespace App.Ui
{
    public sealed partial class ImagePreviewWindow : Window
    {
        /// <summary>
        /// Raw bytes written unchanged by the save handler, so their format must already match the
        /// extension offered in the save dialog.
        /// </summary>
        public byte[] Image { get; set; }

        public ImagePreviewWindow()
        {
            Log.aty();

            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.aty();

            base.OnSourceInitialized(e);
            // Runs after the base call because the window's native handle exists only from this
            // point on.
            WindowHelper.bdn(this);
        }

        private void OnActivated(object sender, EventArgs e)
        {
            Log.aty();
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            Log.aty();

            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = StringTable.ano(-30454681),
                DefaultExt = StringTable.ano(-30469264),
                Filter = StringTable.ano(-30454669),
            };
            // ShowDialog returns a nullable bool, so comparing with true treats both Cancel
            // (false) and null as "do nothing".
            var result = dialog.ShowDialog();
            if (result == true)
            {
                try
                {
                    // File.Create truncates an existing file, and the dialog's overwrite prompt is
                    // the only guard. A null Image throws here and lands in the catch below.
                    using (var stream = System.IO.File.Create(dialog.FileName))
                    {
                        stream.Write(Image, 0, Image.Length);
                    }
                    MessageBoxResult answer = MessageBoxHelper.ajy(string.Format(StringTable.ano(-30524294), Localizer.btb(StringTable.ano(-30454710)), dialog.FileName), StringTable.ano(-30529754), Localizer.btb(StringTable.ano(-30523993)), Localizer.btb(StringTable.ano(-30523976)), MessageBoxImage.Asterisk);
                    // Only the OK answer opens the containing directory; the other button just
                    // dismisses the notice.
                    if (answer == MessageBoxResult.OK)
                        System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(dialog.FileName));
                }
                catch (Exception ex)
                {
                    Log.atx(ex);
                    MessageBox.Show(ex.Message, Localizer.btb(StringTable.ano(-30524465)), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window, but WPF allows it only when the window was
            // opened with ShowDialog.
            DialogResult = false;
        }
    }
}
