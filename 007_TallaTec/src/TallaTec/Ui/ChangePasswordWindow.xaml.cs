/*
 * Asks the user which saved accounts for a host should get a new password. The caller fills Host,
 * Password and Accounts, and the window binds to itself to show Query and the selectable Logins.
 * The change button maps the ticked entries back to their accounts and passes them, with Password,
 * to AutofillHandler.ChangePassword. Either button then closes the window.
 */
using System.Collections.Generic;
using System.Windows;
using TallaTec.Autofill;
using TallaTec.Ui;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Ui {
  /// <summary>
  /// Логика взаимодействия для ChangePasswordWindow.xaml
  /// </summary>
  public partial class ChangePasswordWindow {

    public class Item {
      public bool IsSelected { get; set; }
      public string Login { get; set; }
    }

    public ChangePasswordWindow() {
      D.Func();
      Topmost = true;
      InitializeComponent();
      DataContext = this;
    }

    public string Host { get; set; }

    public string Password { get; set; }

    public List<AFAccount> Accounts { get; set; }

    public string Query {
      get { return StringModel.GetString("change_password_query").Replace("www.example.com", Host); }
    }

    private List<Item> _logins;

    public List<Item> Logins {
      get {
        // Built once on first read, with one entry per account in the same order and every entry
        // pre-ticked. If Accounts is null it returns null, and later changes to Accounts are not
        // picked up.
        if (_logins == null && Accounts != null) {
          _logins = new List<Item>();
          foreach (AFAccount account in Accounts) {
            _logins.Add(new Item { IsSelected = true, Login = account.login });
          }
        }
        return _logins;
      }
    }

    private void OnChangeButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      var logins = new List<AFAccount>();

      for (int i = 0; i < Logins.Count; i++) {
        // Index i in Logins matches Accounts[i] because both lists share the same order. For
        // example, with three accounts and only the second ticked, only Accounts[1] is sent.
        if (Logins[i].IsSelected) {
          logins.Add(Accounts[i]);
        }
      }

      // If no login is ticked, ChangePassword is not called and the window simply closes.
      if (logins.Count != 0) {
        AutofillHandler.ChangePassword(Password, logins);
      } 

      Close();
    }

    private void OnCancelButtonClick(object sender, RoutedEventArgs e) {
      Close();
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e) {
      D.Func();
      ThemeUtils.OnWindowLoaded(this);
    }
  }
}
