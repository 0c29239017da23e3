/*
 * Options panel for autofill: it binds itself as its DataContext and offers a list of password
 * re-prompt intervals, a Windows Hello toggle and buttons that open browser extension pages. The
 * labels in AskPassword are built in the same order as ASK_PASSWORD_VALUES, so a selected index
 * maps straight to the stored setting. Changes to the index or to the Hello flag are written to
 * Settings.Default and saved at once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Hello;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using WPFCustomMessageBox;

namespace TallaTec.Ui.Options
{
    public partial class AutofillControl : UserControl
    {
        public bool IsUwp { get; private set; }
        public List<string> AskPassword { get; private set; }
        public const int ONCE_ASK_PASSWORD = -1;
        public const int ALWAYS_ASK_PASSWORD = -2;
        public int AskPasswordIndex
        {
            get => _askPasswordIndex;
            set
            {
                // Equal values are skipped, and negative indices such as a cleared selection are
                // kept but not written to settings; a non-negative index must be below the length
                // of ASK_PASSWORD_VALUES.
                if (_askPasswordIndex == value) return;
                _askPasswordIndex = value;
                if (value < 0) return;
                Settings.Default.AskPassword = ASK_PASSWORD_VALUES[value];
                Settings.Default.Save();
            }
        }

        public bool Hello
        {
            get => MiscUtils.IsUwp() && Settings.Default.HelloForAutofill;
            set
            {
                // Turning Hello on while it is unavailable shows an error and leaves the setting
                // unchanged; turning it off goes straight to saving.
                if (value && !HelloModel.IsAvailable())
                {
                    var message = $"{StringModel.GetString("hello_config_error")}\n{StringModel.GetString("hello_config_error_2")}";
                    CustomMessageBox.Show(Window.GetWindow(this), message, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                Settings.Default.HelloForAutofill = value;
                Settings.Default.Save();
                UnlockModel.SavePassword();
            }
        }

        private const string CHROME_URL = "https://extensions.example/chrome/password-vault";
        private const string EDGE_URL = "https://extensions.example/edge/password-vault";
        private const string FIREFOX_URL = "https://extensions.example/firefox/password-vault";
        private const string OPERA_URL = "https://extensions.example/opera/password-vault";

        /// <summary>
        /// Minutes between password prompts, with the two negative sentinels at the ends; the order
        /// must match the labels built in PopulateAskPassword.
        /// </summary>
        private static readonly int[] ASK_PASSWORD_VALUES = {
            ALWAYS_ASK_PASSWORD,
            5,
            15,
            30,
            60,
            120,
            180,
            240,
            ONCE_ASK_PASSWORD
        };

        private int _askPasswordIndex;

        public AutofillControl()
        {
            D.Func();
            // The data context and the list are set before InitializeComponent so the XAML
            // bindings find them already populated.
            DataContext = this;
            IsUwp = MiscUtils.IsUwp();
            PopulateAskPassword();
            InitializeComponent();
        }

        private void PopulateAskPassword()
        {
            D.Func();
            AskPassword = new List<string> {StringModel.GetString("always_text")};
            // Only the middle entries: values up to 60 are shown in minutes and larger ones as
            // whole hours, so 180 becomes 3 plus the hours text.
            for (var i = 1; i < ASK_PASSWORD_VALUES.Length - 1; i++)
            {
                var value = ASK_PASSWORD_VALUES[i];
                if (value <= 60)
                    AskPassword.Add($"{value} {StringModel.GetString("minutes_text")}");
                else
                    AskPassword.Add($"{value / 60} {StringModel.GetString("hours_text")}");
            }
            AskPassword.Add(StringModel.GetString("once_text"));
            // Writes the field directly so loading does not save again; a stored value missing
            // from the table falls back to index 0, the always option.
            _askPasswordIndex = Array.IndexOf(ASK_PASSWORD_VALUES, Settings.Default.AskPassword);
            if (_askPasswordIndex < 0 || _askPasswordIndex >= AskPassword.Count) _askPasswordIndex = 0;
        }

        private void OnChromeButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            MiscUtils.OpenUrl(CHROME_URL);
        }

        private void OnEdgeButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            MiscUtils.OpenUrl(EDGE_URL);
        }

        private void OnOperaButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            MiscUtils.OpenUrl(OPERA_URL);
        }

        private void OnFirefoxButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            MiscUtils.OpenUrl(FIREFOX_URL);
        }
    }
}
