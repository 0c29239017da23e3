/*
 * A topmost window that asks which saved accounts for a host should get a new password. The caller
 * fills Host, Password and Accounts before showing it. Logins is built lazily, one checked Item
 * per account in the same order, so the Change handler can map the selected rows back to Accounts
 * by position and pass them to AutofillHandler.ChangePassword.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Autofill;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class ChangePasswordWindow : Window
    {
        public string Host { get; set; }

        public string Password { get; set; }

        public List<AFAccount> Accounts { get; set; }

        /// <summary>
        /// Puts Host in place of the placeholder host inside the localized question text.
        /// </summary>
        public string Query => StringModel.GetString("change_password_query").Replace("www.example.com", Host);

        private List<Item> _logins;

        public List<Item> Logins
        {
            get
            {
                // Built only once, so later changes to Accounts do not show up; every row starts
                // selected.
                if (_logins == null && Accounts != null)
                {
                    _logins = new List<Item>();
                    foreach (var ac in Accounts)
                        _logins.Add(new Item { IsSelected = true, Login = ac.login });
                }

                return _logins;
            }
        }

        public ChangePasswordWindow()
        {
            D.Func();
            Topmost = true;
            InitializeComponent();
            DataContext = this;
        }

        public class Item
        {
            public bool IsSelected { get; set; }
            public string Login { get; set; }
        }

        private void OnChangeButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            var list = new List<AFAccount>();
            for (var i = 0; i < Logins.Count; ++i)
                if (Logins[i].IsSelected)
                    list.Add(Accounts[i]);
            // When nothing is selected, no change call is made, but the window still closes.
            if (list.Count != 0)
                AutofillHandler.ChangePassword(Password, list);
            Close();
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
