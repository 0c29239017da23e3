/*
 * Window whose button copies the last saved sync error text from settings to the clipboard;
 * clipboard failures are only logged.
 */
using System;
using System.Windows;
using TallaTec.Properties;

namespace TallaTec
{
	public partial class SyncErrorDialog : Window
	{
		public SyncErrorDialog()
		{
			D.Func();
			InitializeComponent();
		}

		private void OnCopyToClipboardButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			try
			{
				Clipboard.Clear();
				Clipboard.SetText(Settings.Default.LastSyncErrorInfo);
			}
			catch (Exception ex)
			{
				D.Error(ex);
			}
		}
	}
}
