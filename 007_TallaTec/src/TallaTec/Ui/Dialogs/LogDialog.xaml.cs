/*
 * Shows the application log text, taken once from LogModel when the dialog is built, and lets the
 * user copy it to the clipboard. The window position is restored from settings when the window is
 * created and saved back when it closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Ui.Dialogs
{
	public partial class LogDialog : Window
	{
		public string Text { get; private set; }

		public LogDialog()
		{
			this.InitializeComponent();
			// The text is read once, so log entries written later do not appear until the dialog
			// is opened again.
			this.Text = LogModel.Instance.GetText();
			this.DataContext = this;
		}

		private void OnDialogClosing(object sender, CancelEventArgs e)
		{
			D.Func();
			Settings.Default.LogDialogPlacement = WindowPlacement.GetPlacement(this);
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
			this.HideMinimizeAndMaximizeButtons();
			WindowPlacement.SetPlacement(this, Settings.Default.LogDialogPlacement);
		}

		private void OnCopyTextButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			Clipboard.SetText(this.Text);
		}

		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();
			base.Close();
		}

		private void OnDialogLoaded(object sender, RoutedEventArgs e)
		{
			D.Func();
			ThemeUtils.OnWindowLoaded(this);
		}
	}
}
