using System;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace GDrive
{
    /// <summary>
    /// Presents user with Google OAuth2 authorisation form
    /// </summary>
    public partial class SignInDialog
    {
        #region Fields

        /// <summary>
        /// Regex pattern used to get authorization code from the page title
        /// </summary>
        private const string SUCCESS_REGEX_PATTERN = "Success code=([^\\s]+)";

        #endregion Fields

        #region Properties

        /// <summary>
        /// Google sign in URL
        /// </summary>
        public string SigInUrl { get; set; }

        /// <summary>
        /// Google call back URL
        /// </summary>
        public string CallbackUrl { get; set; }

        /// <summary>
        /// Authorisation code returned by Google OAuth2 service
        /// </summary>
        public string AuthorizationCode { get; private set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public SignInDialog()
        {
            D.Func();
            InitializeComponent();
        }

        /// <summary>
        /// OnLoaded event handler
        /// </summary>
        private void OnDialogLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            D.Func();
            _webBrowser.Navigate(SigInUrl);
        }

        /// <summary>
        /// OnLoadCompleted event handler
        /// </summary>
        private void OnWebBrowserLoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            D.Func(e.Uri);

            // get url by removing the query string
            string url = e.Uri.GetLeftPart(UriPartial.Path).TrimEnd('/');

            // see if it matches our signin callback url
            if (url == CallbackUrl)
            {
                /*
                 * Use the title of the html document returned by the signIn form
                 * This title is either "Success code=<your_code>" or something else when access was denied
                 * Parse the title to determine whether the authentication was successfull and extract the authorisation code
                 */
                try
                {
                    // The page is read only once its URL, minus query and trailing slash, equals
                    // CallbackUrl; the title is read through dynamic because WebBrowser.Document
                    // exposes no typed DOM.
                    dynamic doc = this._webBrowser.Document;
                    string title = doc.Title;

                    // The code runs up to the first whitespace, so a title of "Success code=abc
                    // def" yields "abc".
                    var regex = new Regex(SUCCESS_REGEX_PATTERN);
                    var authestication = regex.Match(title);
                    if (authestication.Success){
                        D.Print("Approved");
                        AuthorizationCode = authestication.Groups[1].ToString();
                        // Setting DialogResult closes the dialog, which raises OnDialogClosing
                        // with the code already set.
                        DialogResult = true;
                    }
                    else
                    {
                        D.Print("Not approved");
                        // A denied request closes the dialog with AuthorizationCode left null.
                        DialogResult = false;
                    }
                }
                catch (Exception ex)
                {
                    // When the title cannot be read, the error is logged and the dialog stays
                    // open, so the user can close it by hand.
                    D.Error(ex);
                }
            }
        }

        /// <summary>
        /// OnDialogClosing event handler
        /// </summary>
        private void OnDialogClosing(object sender, CancelEventArgs e)
        {
            D.Func();
            // This runs on every close, including when the user closes the window, so the code
            // passed here may be null.
            GDriveDriver.OnSignInCompleted(AuthorizationCode);
        }

        #endregion Public methods
    }
}
