/*
 * Code-behind for a WPF dialog whose copy button puts the saved last sync error text from
 * application settings onto the clipboard.
 */
using System;
using System.Windows;

namespace TallaTec
{
    /// <summary>
    ///     Interaction logic for ErrorInfoDialog.xaml
    /// </summary>
    public partial class ErrorInfoDialog
    {
        public ErrorInfoDialog()
        {
            D.Func();
            InitializeComponent();
        }

        private void OnCopyToClipboardButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            // Clipboard calls can throw, for example when another process holds the clipboard or
            // the setting is null, so failures are caught here instead of escaping the click
            // handler.
            try
            {
                Clipboard.Clear();
                Clipboard.SetText(Properties.Settings.Default.LastSyncErrorInfo);
            }
            catch (Exception exception)
            {
                D.Error(exception);
            }
        }
    }
}
