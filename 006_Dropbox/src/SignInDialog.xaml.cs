/*
 * Shows the provider's sign-in page and reports through DialogResult whether the user approved the
 * request token. The caller sets SigInUrl, RequestToken and CallbackUrl before ShowDialog. On load
 * the browser opens SigInUrl, and every navigation is checked against CallbackUrl.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Navigation;
using System.Web;

namespace Dropbox
{
	public partial class SignInDialog : Window
	{
		private const string OAUTH_TOKEN_PARAM = "oauth_token";
		private const string NOT_APPROVED_PARAM = "not_approved";

		public string SigInUrl { get; set; }

		public string RequestToken { get; set; }

		public string CallbackUrl { get; set; }

		public SignInDialog ()
		{
			DebugLog.Func ();

			InitializeComponent ();
		}

		private void OnDialogLoaded ( object sender, RoutedEventArgs e )
		{
			DebugLog.Func ();

			_webBrowser.Navigate ( SigInUrl );
		}

		private void OnWebBrowserNavigating ( object sender, NavigatingCancelEventArgs e )
		{
			DebugLog.Func ( e.Uri );

			// Example: a redirect to the callback with "/?oauth_token=abc&uid=1" gives a path that
			// equals CallbackUrl once the trailing slash is trimmed.
			var path = e.Uri.GetLeftPart ( UriPartial.Path ).TrimEnd ( '/' );

			if ( path != CallbackUrl )
			{
				return;
			}

			// Cancelling stops the browser from loading the callback address. The dialog closes
			// below either way.
			e.Cancel = true;

			// Check query params.

			var query = e.Uri.GetLeftPart ( UriPartial.Query );

			// Continuing the example, the substring is "/?oauth_token=abc&uid=1", and trimming
			// leaves "oauth_token=abc&uid=1".
			var queryStr = query.Substring ( path.Length ).TrimStart ( '/', '?' );

			var pairs = HttpUtility.ParseQueryString ( queryStr ); // System.Web

			foreach ( var key in pairs.AllKeys )
			{
				// Approval needs the returned token to match the one requested. Any other callback
				// sets false, which also closes the dialog.
				if ( key == OAUTH_TOKEN_PARAM && pairs[OAUTH_TOKEN_PARAM] == RequestToken )
				{
					DebugLog.Print ( "Authenticated" );

					DialogResult = true;

					return;
				}
			}

			DialogResult = false;
		}

		private void OnWebBrowserLoaded ( object sender, RoutedEventArgs e )
		{
			DebugLog.Func ();
		}

		public void HideScriptErrors ()
		{
			DebugLog.Func ();

			var fiComWebBrowser = typeof ( System.Windows.Controls.WebBrowser )
				.GetField ( "_axIWebBrowser2", BindingFlags.Instance | BindingFlags.NonPublic );

			if ( fiComWebBrowser == null )
			{
				return;
			}

			var objComWebBrowser = fiComWebBrowser.GetValue ( _webBrowser );

			if ( objComWebBrowser == null )
			{
				return;
			}

			// Setting Silent on the underlying ActiveX browser suppresses its script error
			// pop-ups. The method returns quietly when the private field or its value is absent.
			objComWebBrowser.GetType ().InvokeMember ( "Silent", BindingFlags.SetProperty, null, objComWebBrowser, new object[] { true } );
		}
	}
}
