/*
 * Backs the security settings panel, binding each control to a property that reads and writes
 * Settings.Default. The constructor makes the control its own DataContext and fills the combo box
 * lists and their starting indexes before InitializeComponent. The bindings therefore find
 * everything ready when the XAML loads. The index properties map a combo selection to a stored
 * value through fixed tables and save only when the selection really changes. Hello, fast unlock
 * and paranoid mode also call into UnlockModel or reset other settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using TallaTec.Strings;
using TallaTec.Hello;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Support;
using TallaTec.Database;
using TallaTec.Ui.Dialogs;

namespace TallaTec
{
    public partial class SecurityControl : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both stand for the stored value 0; an auto-lock time of 0 is shown as never.
        /// </summary>
        public const int NEVER = 0;
        public const int OFF = 0;

        /// <summary>
        /// Raised when either auto-lock input changes, so the label bound to AutoLockText is read
        /// again.
        /// </summary>
        public const string AUTO_LOCK_TEXT_PROPERTY = "AutoLockText";

        public bool LockInBackground
        {
            get
            {
                return Settings.Default.LockInBackground;
            }
            set
            {
                Settings.Default.LockInBackground = value;

                NotifyPropertyChanged(AUTO_LOCK_TEXT_PROPERTY);
            }
        }

        public int AutoLock
        {
            get
            {
                return Settings.Default.AutoLock;
            }
            set
            {
                Settings.Default.AutoLock = value;

                NotifyPropertyChanged(AUTO_LOCK_TEXT_PROPERTY);
            }
        }

        public string AutoLockText
        {
            get
            {
                if (Settings.Default.AutoLock == NEVER)
                {
                    return $"{StringModel.GetString("auto_lock_text")}: {StringModel.GetString("never_text")}";
                }

                // For example, AutoLock 15 gives the auto_lock_text string, a colon, 15 and the
                // minutes abbreviation; 0 takes the branch above.
                return $"{StringModel.GetString("auto_lock_text")}: {Settings.Default.AutoLock} {StringModel.GetString("minutes_abbr_text")}";
            }
        }

        public string SixtyMin
        {
            get { return $"60 {StringModel.GetString("minutes_abbr_text")}"; }
        }

        /// <summary>
        /// Set once in the constructor; the XAML shows the Hello check box only when it is true.
        /// </summary>
        public bool IsUwp { get; private set; }

        public bool Hello
        {
            get
            {
                // Reads as off unless all three hold, so a stored true counts for nothing off UWP
                // or without premium.
                return MiscUtils.IsUwp()
                       && PremiumModel.Instance.IsPremium
                       && Settings.Default.Hello;
            }
            set
            {
                // Only switching Hello on is checked. If it is unavailable or the user lacks
                // premium, a message or the premium dialog appears and the setter returns without
                // storing anything. Switching it off skips these checks.
                if (value)
                {
                    if (!HelloModel.IsAvailable())
                    {
                        MessageBox.Show($"{StringModel.GetString("hello_config_error")}\n{StringModel.GetString("hello_config_error_2")}",
                                        StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    if (!PremiumModel.Instance.IsPremium)
                    {
                        PurchasePremium();
                        return;
                    }

                    MessageBox.Show(StringModel.GetString("hello_login_warning"), StringModel.GetString("warning_title"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                Settings.Default.Hello = value;
                Settings.Default.Save();

                // Runs only after the new value is stored and saved, whether Hello was switched on
                // or off.
                UnlockModel.SavePassword();
            }
        }

        private List<int> RequirePasswordValues
        {
            // Days offered for requiring the password; a new list is built on each read, and the
            // combo index maps straight into it.
            get { return new List<int> {5, 10, 15, 30}; }
        }

        public List<string> RequirePassword { get; private set; }

        private int _requirePasswordIndex;

        public int RequirePasswordIndex
        {
            get
            {
                return _requirePasswordIndex;
            }
            set
            {
                if (_requirePasswordIndex != value)
                {
                    _requirePasswordIndex = value;

                    // The backing index changes even when out of range, as with -1 for no
                    // selection, but only a valid index writes a setting: index 2 stores 15.
                    if (value >= 0 && value < RequirePasswordValues.Count)
                    {
                        Settings.Default.RequirePassword = RequirePasswordValues[value];
                        Settings.Default.Save();
                    }
                }
            }
        }

        public List<string> EmptyClipboard { get; private set; }

        private int _emptyClipboardIndex;

        public int EmptyClipboardIndex
        {
            get
            {
                return _emptyClipboardIndex;
            }
            set
            {
                if (_emptyClipboardIndex != value)
                {
                    _emptyClipboardIndex = value;

                    // The index itself is stored: entry 0 is never and entry i is i minutes, as
                    // built in PopulateEmptyClipboard.
                    if (value >= 0)
                    {
                        Settings.Default.EmptyClipboard = value;
                        Settings.Default.Save();
                    }
                }
            }
        }

        private List<int> PasswordAttemptsValues
        {
            // 0 means unlimited attempts and is listed first.
            get { return new List<int> {0, 5, 10, 15, 20, 25}; }
        }

        public List<string> PasswordAttempts { get; private set; }

        private int _passwordAttemptsIndex;

        public int PasswordAttemptsIndex
        {
            get
            {
                return _passwordAttemptsIndex;
            }
            set
            {
                if (_passwordAttemptsIndex != value)
                {
                    _passwordAttemptsIndex = value;

                    if (value >= 0 && value < PasswordAttemptsValues.Count)
                    {
                        Settings.Default.PasswordAttempts = PasswordAttemptsValues[value];
                        Settings.Default.Save();
                    }
                }
            }
        }

        public int FastUnlockIndex
        {
            get
            {
                return Settings.Default.FastUnlock;
            }
            set
            {
                // The combo index is stored as is, with no table, and UnlockModel.SavePassword
                // runs on every set after the save.
                Settings.Default.FastUnlock = value;
                Settings.Default.Save();

                UnlockModel.SavePassword();
            }
        }

        public SecurityControl()
        {
            // Set before InitializeComponent so bindings created while loading the XAML resolve
            // against this control.
            DataContext = this;

            IsUwp = MiscUtils.IsUwp();

            PopulateRequirePassword();
            PopulatePasswordAttempts();
            PopulateEmptyClipboard();

            InitializeComponent();
        }

        private void PopulateRequirePassword()
        {
            RequirePassword = new List<string>();

            for ( var i = 0; i < RequirePasswordValues.Count; i++)
            {
                var value = RequirePasswordValues[i];

                RequirePassword.Add($"{value} {StringModel.GetString("days_text")}");
            }

            // A stored value missing from the table, such as 7, gives -1 and shows index 0 (5
            // days). The backing field is set directly, so nothing is saved until the user picks
            // again.
            var requirePasswordIndex = RequirePasswordValues.IndexOf(Settings.Default.RequirePassword);

            _requirePasswordIndex = requirePasswordIndex != -1 ? requirePasswordIndex : 0;
        }

        private void PopulatePasswordAttempts()
        {
            PasswordAttempts = new List<string>();

            for (var i = 0; i < PasswordAttemptsValues.Count; i++)
            {
                var value = PasswordAttemptsValues[i];

                if (value == 0)
                {
                    PasswordAttempts.Add(StringModel.GetString("unlimited_text"));
                }
                else
                {
                    PasswordAttempts.Add(value.ToString());
                }
            }

            var passwordAttemptsIndex = PasswordAttemptsValues.IndexOf(Settings.Default.PasswordAttempts);

            _passwordAttemptsIndex = passwordAttemptsIndex != -1 ? passwordAttemptsIndex : 0;
        }

        private void PopulateEmptyClipboard()
        {
            EmptyClipboard = new List<string>();
            EmptyClipboard.Add(StringModel.GetString("never_text"));

            // Builds Never followed by 1 to 5 minutes, six entries, so a list position equals its
            // minute count.
            for (var i = 1; i <= 5; i++)
            {
                EmptyClipboard.Add($"{i} {StringModel.GetString("minutes_abbr_text")}");
            }

            _emptyClipboardIndex = Settings.Default.EmptyClipboard;
            // A stored index outside 0 to 5 shows as Never.
            if (_emptyClipboardIndex < 0 || _emptyClipboardIndex >= EmptyClipboard.Count)
            {
                _emptyClipboardIndex = 0;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void OnParanoidModeClick(object sender, RoutedEventArgs e)
        {
            // Queued on the dispatcher so the check runs after the click and its two-way binding
            // have finished, when ParanoidMode holds the box's new state. Unchecking does nothing
            // further.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                                                                         {
                                                                             if (Settings.Default.ParanoidMode)
                                                                             {
                                                                                 if (MessageBox.Show(StringModel.GetString("paranoid_mode_warning"),
                                                                                                     "TallaTec",
                                                                                                     MessageBoxButton.OKCancel,
                                                                                                     MessageBoxImage.Exclamation) == MessageBoxResult.OK)
                                                                                 {
                                                                                     Settings.Default.CrashReporting = false;
                                                                                     Settings.Default.UsageStatistics = false;
                                                                                     Settings.Default.UseWebsiteIcons = false;

                                                                                     Settings.Default.Save();

                                                                                     // Going through the combo's two-way binding, this
                                                                                     // sets FastUnlockIndex to 0, which saves and calls
                                                                                     // UnlockModel.SavePassword.
                                                                                     _fastUnlockComboBox.SelectedIndex = 0;

                                                                                     DataSourceFactory.GetCurrentSource().Model.SimulateUpdate();

                                                                                     return;
                                                                                 }

                                                                                 // Declining switches the mode back off, which the
                                                                                 // bound check box then reflects.
                                                                                 Settings.Default.ParanoidMode = false;
                                                                             }
                                                                         }));
        }

        private void PurchasePremium()
        {
            var premiumDialog = new PremiumDialog {Owner = Window.GetWindow(this)};

            premiumDialog.ShowDialog();
        }
    }
}
