/*
 * Backs the autofill settings page. The control binds to itself and builds a localized list of
 * ask-password choices. It maps the chosen list index to a stored minute count or sentinel, and it
 * guards the Windows Hello toggle with availability and premium checks. The constructor fills
 * AskPassword before InitializeComponent so the list exists when the XAML bindings first read it.
 * Each browser button opens a fixed extension store page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Hello;

namespace TallaTec
{
    /// <summary>
    /// Логика взаимодействия для AutofillControl.xaml
    /// </summary>
    public partial class AutofillControl : UserControl
    {
        /// <summary>
        /// Sentinels stored in the AskPassword setting in place of a minute count; they sit at the
        /// two ends of ASK_PASSWORD_VALUES.
        /// </summary>
        public const int ONCE_ASK_PASSWORD = -1;
        public const int ALWAYS_ASK_PASSWORD = -2;

        /// <summary>
        /// Setting values in display order, so index i here matches item i of AskPassword and a
        /// combo index maps straight to the stored value.
        /// </summary>
        private static readonly int[] ASK_PASSWORD_VALUES = new int[]
        {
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

        private const string CHROME_URL = "https://chrome.google.com/webstore/detail/CHROME_EXTENSION_ID";
        private const string EDGE_URL = "https://microsoftedge.microsoft.com/addons/detail/EDGE_EXTENSION_ID";
        private const string FIREFOX_URL = "https://addons.mozilla.org/firefox/addon/FIREFOX_EXTENSION_ID/";
        private const string OPERA_URL = "https://addons.opera.com/en/extensions/details/OPERA_EXTENSION_ID/";

        private int _askPasswordIndex;

        public List<string> AskPassword { get; private set; }

        public int AskPasswordIndex
        {
            get
            {
                return _askPasswordIndex;
            }
            set
            {
                // Only a changed index is persisted; a negative index is kept in the field but not
                // written, and an index at or past the table length throws on the lookup.
                if (_askPasswordIndex != value)
                {
                    _askPasswordIndex = value;

                    if (value >= 0)
                    {
                        Properties.Settings.Default.AskPassword = ASK_PASSWORD_VALUES[value];
                        Properties.Settings.Default.Save();
                    }
                }
            }
        }

        public bool IsUwp { get; private set; }

        public bool Hello
        {
            get
            {
                // Reads as on only when all three conditions hold, so a stored true still reads as
                // off outside UWP or without premium.
                return MiscUtils.IsUwp() && PremiumModel.Instance.IsPremium && Properties.Settings.Default.HelloForAutofill;
            }
            set
            {
                // Turning off skips both checks; turning on returns early without saving when
                // Hello is unavailable or the user is not premium, leaving the stored value
                // unchanged.
                if (value)
                {
                    if (!HelloModel.IsAvailable())
                    {
                        MessageBox.Show($"{StringModel.GetString("hello_config_error")}\n{StringModel.GetString("hello_config_error_2")}",
                            StringModel.GetString("error_title"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Warning);

                        return;
                    }

                    if (!PremiumModel.Instance.IsPremium)
                    {
                        // On this path the setting stays unsaved whatever the dialog's outcome, so
                        // the toggle must be set again after buying.
                        PurchasePremium();
                        return;
                    }
                }

                Properties.Settings.Default.HelloForAutofill = value;
                Properties.Settings.Default.Save();

                // Force to re-save password with the new setting
                UnlockModel.SavePassword();
            }
        }

        public AutofillControl()
        {
            DataContext = this;

            IsUwp = MiscUtils.IsUwp();

            PopulateAskPassword();

            InitializeComponent();
        }

        private void PopulateAskPassword()
        {
            AskPassword = new List<string>();

            AskPassword.Add(StringModel.GetString("always_text"));

            // Skips the first and last sentinels; values up to 60 show as minutes and larger ones
            // as whole hours, e.g. 180 becomes 180 / 60 = "3 hours".
            for (int i = 1; i < ASK_PASSWORD_VALUES.Length - 1; i++)
            {
                var minutes = ASK_PASSWORD_VALUES[i];

                if (minutes <= 60)
                    AskPassword.Add($"{minutes} {StringModel.GetString("minutes_text")}");
                else
                    AskPassword.Add($"{minutes / 60} {StringModel.GetString("hours_text")}");
            }

            AskPassword.Add(StringModel.GetString("once_text"));

            // Maps the stored value back to its position, e.g. 30 gives index 3; an unknown value
            // gives -1 and falls back to 0, the always choice.
            _askPasswordIndex = Array.IndexOf(ASK_PASSWORD_VALUES, Properties.Settings.Default.AskPassword);

            if (_askPasswordIndex < 0 || _askPasswordIndex >= AskPassword.Count)
                _askPasswordIndex = 0;
        }

        private void OnChromeButtonClick(object sender, RoutedEventArgs e)
        {
            MiscUtils.OpenUrl(CHROME_URL);
        }

        private void OnEdgeButtonClick(object sender, RoutedEventArgs e)
        {
            MiscUtils.OpenUrl(EDGE_URL);
        }

        private void OnOperaButtonClick(object sender, RoutedEventArgs e)
        {
            MiscUtils.OpenUrl(OPERA_URL);
        }

        private void OnFirefoxButtonClick(object sender, RoutedEventArgs e)
        {
            MiscUtils.OpenUrl(FIREFOX_URL);
        }

        private void PurchasePremium()
        {
            // Owner ties the modal dialog to whichever window hosts this control.
            var dlg = new PremiumDialog()
            {
                Owner = Window.GetWindow(this)
            };

            dlg.ShowDialog();
        }
    }
}
