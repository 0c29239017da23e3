/*
 * Modal window whose browser opens SigInUrl when loaded and checks each finished page. When a page
 * at CallbackUrl loads, the window closes: it returns true with AuthorizationCode set if the query
 * has a code parameter, and false otherwise.
 */
using System;
using System.IO;
using System.Web;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using SkyDrive;

namespace SkyDrive
{
  public partial class SignInDialog: Window
  {
    public string SigInUrl { get; set; }

    public string CallbackUrl { get; set; }

    public string AuthorizationCode { get; private set; }

    private const string CODE_PARAM="code";

    public SignInDialog()
    {
      Diagnostics2.Func();
      InitializeComponent();
    }

    private void OnDialogLoaded(object sender, RoutedEventArgs e)
    {
      Diagnostics2.Func();
      _webBrowser.Navigate(SigInUrl);
    }

    private void OnWebBrowserLoadCompleted(object sender, NavigationEventArgs e)
    {
      Diagnostics2.Func();
      // Keeps scheme, host and path, drops the query and any trailing slash, so it can be compared
      // directly with CallbackUrl.
      var loadedUrl=e.Uri.GetLeftPart(UriPartial.Path).TrimEnd('/');
      if (this.IsVisible && loadedUrl==CallbackUrl)
      {
        var fullUrl=e.Uri.GetLeftPart(UriPartial.Query);
        var queryString=fullUrl.Substring(loadedUrl.Length).TrimStart('/','?');
        var queryParams=HttpUtility.ParseQueryString(queryString);
        foreach (var name in queryParams.AllKeys)
        {
          if (name==CODE_PARAM)
          {
            Diagnostics2.Print("Authenticated");
            this.AuthorizationCode=queryParams.Get(CODE_PARAM);
            this.DialogResult=true;
            return;
          }
        }
        this.DialogResult=false;
      }
    }
  }
}
