/*
 * Asks whether to save or update a login captured from a web page. The caller fills the properties
 * before showing the window, and Accounts must not be null because Query and SaveButton read its
 * Count. An empty list means save and a non-empty list means update.
 */
using System.Collections.Generic;
using System.Windows;
using TallaTec.Autofill;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class SavePasswordWindow : Window
    {
        public string Host { get; set; }

        public string Href { get; set; }

        public string theTitle { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public List<AFAccount> Accounts { get; set; }

        /// <summary>
        /// The localized query contains a sample host name, which is replaced with the real Host.
        /// </summary>
        public string Query => StringModel.GetString(Accounts.Count == 0 ? "save_password_query" : "update_password_query")
            .Replace("www.example.com", Host);

        public string SaveButton => StringModel.GetString(Accounts.Count == 0 ? "save_button" : "update_button");
        
        public bool NeverAsk { get; set; }

        public SavePasswordWindow()
        {
            D.Func();
            // Kept above other windows so the prompt stays visible over the browser.
            Topmost = true;
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Runs however the window closes, so a checked NeverAsk adds Host to the ignored URLs for
        /// both Save and Not Now.
        /// </summary>
        void OnWindowClosed(object sender, System.EventArgs e)
        {
            D.Func();
            if (NeverAsk)
                AutofillService.Instance.Handler.IgnoreUrl(Host);
        }

        void OnSaveButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            AutofillHandler.SavePassword(Href, theTitle, Login, Password, Accounts);
            Close();
        }
        
        void OnNotNowButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
