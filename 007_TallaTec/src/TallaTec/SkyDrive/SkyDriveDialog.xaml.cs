using System;
using System.Windows;

namespace TallaTec.SkyDrive
{
	/// <summary>
	/// Simple dialog window with one web browser on board
	/// to display SkyDrive auth page
	/// </summary>
	public partial class SkyDriveDialog : Window
	{
		public string SignInUrl { get; set; }
		public string SignOutUrl { get; set; }
		public string CallbackUrl { get; set; }
		public SkyDriveAuthResult AuthResult { get; private set; }

		public SkyDriveDialog()
		{
			D.Func();
			InitializeComponent();
		}

		private void OnDialogLoaded(object sender, RoutedEventArgs e)
		{
			D.Func();
			// Display logout page to clear 'remember me' cookie
			_webBrowser.Navigate(SignOutUrl);
		}

		private void OnWebBrowserLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
		{
			D.Func(e.Uri);
			// Ignore these events when the dialog is hidden
			if (IsVisible)
			{
				if (e.Uri.AbsoluteUri.StartsWith(SignOutUrl))
				{
					// The first load of WebBrowser goes to page of logging out
					// Destroys cookies that keeps users signed in as last user who used application,
					// prevents user from entering email different from the stored last user's cookied email
					_webBrowser.Navigate(SignInUrl);
					return;
				}

				if (e.Uri.AbsoluteUri.StartsWith(CallbackUrl))
				{
					// We have navigated to the callback page, which indicates
					// that authentication and authorization over. Now let's 
					// see if we got one.
					AuthResult = new SkyDriveAuthResult(e.Uri);
					DialogResult = true;
				}
			}
		}
	}
}
