/*
 * Asks whether to save or update a password for a site, binding to its own properties. Save hands
 * the account and the outdated list to AutofillHandler.SavePassword and closes; closing by any
 * route then honours the never-ask choice for the host.
 */
using System.Collections.Generic;
using System.Windows;
using JetBrains.Annotations;
using TallaTec.Autofill;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Ui
{
  public partial class SavePasswordWindow : Window
  {
    [PublicAPI]
    public string Host { get; set; }
    
    [PublicAPI]
    public string Href { get; set; }
    
    [PublicAPI]
    public AFAccount Account { get; set; }
    
    [PublicAPI]
    public List<AFAccount> Outdated { get; set; }
    
    /// <summary>
    /// Outdated must be set before this is read: an empty list asks to save, any entries ask to
    /// update, and the placeholder host in the text is replaced by Host.
    /// </summary>
    [PublicAPI]
    public string Query => StringModel.GetString(Outdated.Count == 0 ? "save_password_query" : "update_password_query").
      Replace("www.example.com", Host);
    
    [PublicAPI]
    public string SaveButton => StringModel.GetString(Outdated.Count == 0 ? "save_button" : "update_button");
        
    [PublicAPI]
    public bool NeverAsk {  get; set; }
    
    public SavePasswordWindow()
    {
      D.Func();
      
      Topmost = true;
      InitializeComponent();
      // These properties raise no change notifications, so bindings see only values set before the
      // window shows.
      DataContext = this;
    }

    private void OnWindowClosed(object sender, System.EventArgs e)
    {
      D.Func();
      
      // Runs on every close, including after Save, so a set NeverAsk always ignores the host.
      if (NeverAsk)
      {
        AutofillService.Instance.Handler.IgnoreUrl(Host);
      }
    }
    
    private void OnSaveButtonClick(object sender, RoutedEventArgs e)
    {
      D.Func();
      
      AutofillHandler.SavePassword(Href, Account, Outdated);
      
      Close();
    }

    private void OnNotNowButtonClick(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void OnWindowLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
      D.Func();
      
      ThemeUtils.OnWindowLoaded(this);
    }
  }
}
