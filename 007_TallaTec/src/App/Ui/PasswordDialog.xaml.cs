/*
 * A modal picker that lets the user choose which stored logins get autofilled with one password.
 * Before the window is shown, the caller sets the search text, the password and the login records.
 * The window is its own DataContext, so bindings read Query and Logins. Logins builds one row per
 * record, each selected at the start. OnAutofill maps the selected rows back to records by
 * position and hands them to CredentialStore.AutoFill.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed partial class LoginPickerWindow : Window
    {
        string m_query;
        string m_password;
        List<LoginRecord> m_logins;
        List<LoginItem> m_loginsInfo;

        public LoginPickerWindow()
        {
            Log.Debug();

            Topmost = true;
            InitializeComponent();

            DataContext = this;
        }

        public string GetSearchText()
        {
            return m_query;
        }

        public void SetSearchText(string query)
        {
            m_query = query;
        }

        public string Password
        {
            get { return m_password; }
            set { m_password = value; }
        }

        public List<LoginRecord> GetLoginRecords()
        {
            return m_logins;
        }

        public void SetLoginRecords(List<LoginRecord> logins)
        {
            m_logins = logins;
        }

        /// <summary>
        /// Puts the search text in place of a placeholder inside a localized message.
        /// </summary>
        public string Query => Localizer.Get(StringTable.Get(-30525675)).Replace(StringTable.Get(-30525583), GetSearchText());

        public List<LoginItem> Logins
        {
            get
            {
                // Built only on the first read that finds records and cached after that, so
                // SetLoginRecords has to be called before bindings first read Logins.
                if (m_loginsInfo == null && GetLoginRecords() != null)
                {
                    m_loginsInfo = new List<LoginItem>();

                    foreach (var login in GetLoginRecords())
                    {
                        m_loginsInfo.Add(new LoginItem { IsSelected = true, Login = login.login });
                    }
                }

                return m_loginsInfo;
            }
        }

        private void OnAutofill(object sender, System.Windows.RoutedEventArgs e)
        {
            Log.Debug();

            var selectedLogins = new List<LoginRecord>();

            // Row i pairs with record i, since the rows were created in record order.
            for (var i = 0; i < Logins.Count; i++)
            {
                if (Logins[i].IsSelected)
                {
                    selectedLogins.Add(GetLoginRecords()[i]);
                }
            }

            // With nothing selected, no autofill happens, but the window still closes.
            if (selectedLogins.Count != 0)
            {
                CredentialStore.AutoFill(Password, selectedLogins);
            }

            Close();
        }

        private void OnCancel(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Row model for the list: one login name and whether the user has it selected.
        /// </summary>
        public sealed class LoginItem
        {
            bool m_isSelected;
            string m_login;

            public bool IsSelected
            {
                get { return m_isSelected; }
                set { m_isSelected = value; }
            }
            public string Login
            {
                get { return m_login; }
                set { m_login = value; }
            }
        }
    }
}
