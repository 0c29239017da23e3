/*
 * A WPF options panel that binds to itself and reads and writes lock, clipboard and
 * password-attempt settings straight from the application settings. Each setter raises a change
 * notification for the text property built from that value, so its label refreshes. The
 * password-attempts combo box maps list positions to multiples of five, with position zero meaning
 * unlimited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Strings;

namespace TallaTec
{
    public partial class SecurityOptionsControl : UserControl, INotifyPropertyChanged
    {
        public const string AUTO_LOCK_TEXT_PROPERTY = "AutoLockText";
        public const string EMPTY_CLIPBOARD_TEXT_PROPERTY = "EmptyClipboardText";

        /// <summary>
        /// A stored value of zero minutes means the feature is off, and the text properties then
        /// show the never label.
        /// </summary>
        public static int NEVER = 0;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// AutoLockText depends on this flag too, so changing it notifies AutoLockText.
        /// </summary>
        public bool LockInBackground
        {
            get { return Properties.Settings.Default.LockInBackground; }
            set {
                Properties.Settings.Default.LockInBackground = value;
                NotifyPropertyChanged(AUTO_LOCK_TEXT_PROPERTY);
                }
        }

        public int AutoLock
        {
            get { return Properties.Settings.Default.AutoLock; }
            set {
                Properties.Settings.Default.AutoLock = value;
                NotifyPropertyChanged(AUTO_LOCK_TEXT_PROPERTY);


            }
        }

        /// <summary>
        /// When locking in the background is on, the timeout is left out. Otherwise the label reads
        /// like "auto_lock_text: 15 minutes_abbr_text", using the localized strings.
        /// </summary>
        public string AutoLockText
        {
            get
            {
                if (Properties.Settings.Default.LockInBackground)
                {
                    return StringModel.GetString("auto_lock_text");
                }

                if (Properties.Settings.Default.AutoLock == NEVER)
                {
                    return String.Format("{0}: {1}",
                        StringModel.GetString("auto_lock_text"),
                        StringModel.GetString("never_text"));
                }
                else
                {
                    return String.Format("{0}: {1} {2}",
                        StringModel.GetString("auto_lock_text"),
                        Properties.Settings.Default.AutoLock,
                        StringModel.GetString("minutes_abbr_text"));
                }
            }
        }

        public int EmptyClipboard
        {
            get { return Properties.Settings.Default.EmptyClipboard; }
            set 
            { 
                Properties.Settings.Default.EmptyClipboard = value;
                NotifyPropertyChanged(EMPTY_CLIPBOARD_TEXT_PROPERTY);
            }
        }

        public string EmptyClipboardText
        {
            get
            {
                if (Properties.Settings.Default.EmptyClipboard == NEVER)
                {
                    return String.Format("{0}: {1}",
                        StringModel.GetString("empty_clipboard_text"),
                        StringModel.GetString("never_text"));

                }
                else
                {
                    return String.Format("{0}: {1} {2}",
                        StringModel.GetString("empty_clipboard_text"),
                        Properties.Settings.Default.EmptyClipboard,
                        StringModel.GetString("minutes_abbr_text"));
                }
            }
        }

        public List<string> PasswordAttemptsItems
        {
            get; 
            private set;
        }

        public int PasswordAttemptsSelectedIndex
        {
            // The index is the count divided by 5: 0 is unlimited, 1 is 5 and 5 is 25. Integer
            // division puts a stored count of 7 on index 1, which shows "5".
            get { return Properties.Settings.Default.PasswordAttempts / 5; }
            set { Properties.Settings.Default.PasswordAttempts = value * 5; }
        }

        public SecurityOptionsControl()
        {
            D.Func();
            // Set before InitializeComponent so the XAML bindings resolve against this instance.
            this.DataContext = this;

            PasswordAttemptsItems = new List<string>()
            {
                "5",
                "10",
                "15",
                "20",
                "25",
            };

            // Putting unlimited first makes the six items line up with the multiply-by-five index
            // mapping.
            PasswordAttemptsItems.Insert(0, StringModel.GetString("unlimited_text"));


            InitializeComponent();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
