/*
 * A dialog whose only action is its Close button, which closes the window; the activation and
 * closing handlers only call D.Func.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace TallaTec
{
	public partial class PrivacyDialog : Window
	{
		/// <summary>
		/// Initializes a new instance of the PrivacyDialog class.
		/// </summary>
		public PrivacyDialog()
		{
			D.Func();

			InitializeComponent();
		}

		protected override void OnSourceInitialized(System.EventArgs e)
		{
			D.Func();
			
			base.OnSourceInitialized(e);
			// Runs after the base call, once the native window handle exists.
			this.HideMinimizeAndMaximizeButtons();
		}

		private void OnDialogActivated(object sender, EventArgs e)
		{
			D.Func();
		}

		private void OnCloseButtonClick(object sender, RoutedEventArgs e)
		{
			D.Func();

			Close();
		}

		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			D.Func();
		}
	}
}
