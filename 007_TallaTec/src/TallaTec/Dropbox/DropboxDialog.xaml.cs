/*
 * Shows the sign-in page in an embedded browser and watches every navigation. When the browser
 * heads for CallbackUrl, the token is read from the URL fragment, and the dialog closes with true
 * and AccessToken set, or with false. SignInUrl, RequestToken and CallbackUrl must be set before
 * the window loads.
 */
using System;
using System.Windows;

namespace TallaTec.Dropbox
{
    public partial class DropboxDialog
    {
		public string SignInUrl { get; set; }
		public string RequestToken { get; set; }
        public string CallbackUrl { get; set; } 
		public string AccessToken { get; private set; }

        public DropboxDialog()
        {
            D.Func();
            InitializeComponent();
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            _webBrowser.Navigate(SignInUrl);
        }

        private void OnWebBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
			D.Func(e.Uri);

			if (e.Uri.ToString().StartsWith(CallbackUrl, StringComparison.OrdinalIgnoreCase))
            {
                try
                {
					var tokenResult = global::Dropbox.Api.DropboxOAuth2Helper.ParseTokenFragment(e.Uri);
					// The state in the fragment must equal RequestToken and a token must be
					// present; otherwise the result is rejected.
					if (tokenResult.State == RequestToken && !String.IsNullOrEmpty(tokenResult.AccessToken))
                    {
						D.Print("Authenticated");
						AccessToken = tokenResult.AccessToken;
						DialogResult = true;
					}
					else
					{
						DialogResult = false;
					}
				}
				catch (ArgumentException ex)
                {
                    D.Error(ex);
                    DialogResult = false;
                }
                finally
                {
                    // The callback page itself is never loaded, whatever the outcome.
                    e.Cancel = true;
                }
            }
        }
    }
}
