/*
 * WPF window that hosts a web browser on the OAuth sign-in page and captures the access token from
 * the redirect to CallbackUrl. The caller sets SignInUrl and CallbackUrl before ShowDialog, and
 * navigation starts on Loaded.
 */
using System.Text.RegularExpressions;
using System.Windows;

namespace YDisk
{
    public partial class SignInDialog : Window
    {
        public string SignInUrl { get; set; }
        public string AccessToken { get; private set; }
        public string CallbackUrl { get; set; }

        public SignInDialog()
        {
            Logger.Func();
            InitializeComponent();
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            Logger.Func();
            _webBrowser.Navigate(SignInUrl);
        }

        private void OnWebBrowserNavigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            Logger.Func(e.Uri);
            string url = e.Uri.ToString();
            // Redirects to the callback address are cancelled, and the token is read from the URL
            // instead of loading a page. CallbackUrl must be set, or StartsWith throws.
            if (url.StartsWith(CallbackUrl))
            {
                e.Cancel = true;
                // Extract token from url
                Regex tokenRegex = new Regex("access_token=(.*?)(&|$)");
                Match m = tokenRegex.Match(url);
                if (m.Success)
                {
                    Logger.Print("Authenticated");
                    AccessToken = m.Groups[1].Value;
                    // Setting DialogResult closes the window and becomes the return value of
                    // ShowDialog.
                    DialogResult = true;
                }
                else
                {
                    DialogResult = false;
                }
            }
        }
    }
}
