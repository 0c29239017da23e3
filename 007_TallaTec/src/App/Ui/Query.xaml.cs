/*
 * A modal password prompt that returns a SecurePassword, either typed in or read back through
 * Windows Hello. The constructor sets a localized prompt and turns Hello on only if Hello is
 * available and a password is stored securely. OK is enabled while the box holds a password, and
 * the dialog result closes the window. The Hello path turns its button off, queues the retrieval
 * through the dispatcher so the UI can update first, then turns the button back on and either
 * returns the password or shows the error.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace App.Ui
{
    public sealed partial class PasswordPromptWindow : Window, INotifyPropertyChanged
    {
        SecurePassword m_stored;
        string m_prompt;
        bool m_isOwn;
        bool m_isOkEnabled;
        /// <summary>
        /// The constructor always overwrites this starting value.
        /// </summary>
        bool m_helloEnabled = true;

        public PasswordPromptWindow()
        {
            Log.Debug();

            InitializeComponent();
            DataContext = this;

            Prompt = Localizer.Get(StringTable.Get(-30524869));
            IsOwnPassword = true;

            // Requires all three: Hello support, a stored password, and storage the app reports as
            // secure.
            HelloEnabled = Browser.HasWindowsHello() && HelloAuthenticator.HasStoredPassword(true) &&
                AppInfo.Instance.IsPasswordStoredSecure();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SecurePassword Password
        {
            get { return m_stored; }
            private set{ m_stored = value; }
        }

        public string Prompt
        {
            get { return m_prompt; }
            set { m_prompt = value; }
        }

        public bool IsOwnPassword
        {
            get { return m_isOwn; }
            set { m_isOwn = value; }
        }

        public bool IsOkEnabled
        {
            get { return m_isOkEnabled; }
            private set
            {
                if (m_isOkEnabled != value)
                {
                    m_isOkEnabled = value;
                    RaiseEvent("IsOkEnabled");
                }
            }
        }

        public bool HelloEnabled
        {
            get{ Log.Debug();
                return m_helloEnabled; }
            set
            {
                Log.Debug(value);
                m_helloEnabled = value;
                RaiseEvent("HelloEnabled");
            }
        }

        /// <summary>
        /// Computed on each read with no change notification, so it reflects IsOwnPassword at the
        /// time a binding reads it.
        /// </summary>
        public bool HelloVisible => Browser.HasWindowsHello() && IsOwnPassword;

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Debug();

            base.OnSourceInitialized(e);
            WindowHelper.RemoveIcon(this);
        }

        private void OnActivated(object sender, System.EventArgs e)
        {
            Log.Debug();
        }

        private void OnPasswordKeyUp(object sender, KeyEventArgs e)
        {
            // Checked on every key release, so OK turns off again once the box is emptied.
            IsOkEnabled = !SecurePassword.IsNull(passwordBox.Password);
        }

        private void OnYes(object sender, System.Windows.RoutedEventArgs _)
        {
            Log.Debug();

            Password = passwordBox.Password;
            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            DialogResult = true;
        }

        private void OnNo(object sender, System.Windows.RoutedEventArgs _)
        {
            DialogResult = false;
        }

        private void OnHello(object sender, System.Windows.RoutedEventArgs _)
        {
            Log.Debug();
            _Hello(true);

            // Input priority runs after Render, so the disabled Hello button is drawn before
            // GetPassword starts.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(PerformQuit));
        }

        void PerformQuit()
        {
            Log.Debug();

            string error = null;
            SecurePassword password = HelloAuthenticator.GetPassword(out error);

            // Hello is turned back on whatever the outcome, so the user can try again.
            _Hello(false);

            if (!SecurePassword.IsNull(password))
            {
                Password = password;
                DialogResult = true;
                return;
            }

            // A failure with no error text leaves the dialog open without a message.
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, Localizer.Get(StringTable.Get(-30524465)), MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// True marks a Hello attempt in progress and turns the button off; false turns it back on.
        /// </summary>
        void _Hello( bool flag )
        {
            Log.Debug( flag );

            if (flag)
            {
                HelloEnabled = false;
            }
            else
            {
                HelloEnabled = true;
            }
        }

        void RaiseEvent(string v)
        {
            if(PropertyChanged != null )
            {
                PropertyChanged(this,
                    new PropertyChangedEventArgs(v));
            }
        }
    }
}
