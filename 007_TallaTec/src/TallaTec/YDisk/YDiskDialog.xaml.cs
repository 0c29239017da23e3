/*
 * Runs a browser sign-in inside a window. On load it opens SignInUrl and watches each navigation.
 * When the browser heads for an address starting with CallbackUrl, it stops that navigation, reads
 * the access_token value from the address and closes with DialogResult true, or false if no token
 * is present. Callers set both URLs before showing the window.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using System.Text.RegularExpressions;


namespace TallaTec.YDisk
{
    public partial class YDiskDialog : Window
    {
        public string SignInUrl { get; set; }
        public string AccessToken { get; private set; }

        public string CallbackUrl { get; set; }

        public YDiskDialog()
        {
            D.Func();
            InitializeComponent();
        }

        private void OnDialogLoaded(object sender, RoutedEventArgs e)
        {
            D.Func();
            _webBrowser.Navigate(SignInUrl);
        }

        private void OnWebBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            D.Func(e.Uri);
            var uri = e.Uri.ToString();
            if (uri.StartsWith(CallbackUrl))
            {
                // Cancelled so the browser never loads the callback address; the token is read
                // from the address string itself.
                e.Cancel = true;
                // The lazy group stops at the first & or at the end, so for
                // ...#access_token=abc&expires_in=3600 group 1 is abc.
                var regex = new Regex("access_token=(.*?)(&|$)");
                var match = regex.Match(uri);
                if (match.Success)
                {
                    D.Print("Authenticated");                
                    AccessToken = match.Groups[1].Value;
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
