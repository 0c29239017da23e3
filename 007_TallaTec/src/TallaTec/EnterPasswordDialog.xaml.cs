/*
 * Modal window that asks for a password, either typed or obtained through Windows Hello, and hands
 * it back in Password with DialogResult true. Each key-up enables OK only while the box holds
 * text. The Hello button disables itself and queues authentication on the dispatcher, then
 * re-enables itself. On success it closes the dialog; on failure it shows any error. Set
 * DatabaseModel and IsOwnPassword before showing the window, because Hello availability is
 * computed in OnSourceInitialized.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TallaTec.Strings;
using TallaTec.Models;
using TallaTec.Support;
using TallaTec.Hello;
using TallaTec.Database;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for EnterPasswordDialog.xaml
    /// </summary>
    public partial class EnterPasswordDialog: Window, INotifyPropertyChanged
    {
        public const string IS_OK_ENABLED_PROPERTY = "IsOkEnabled";
        private bool _isOkEnabled;

        public const string HELLO_ENABLED_PROPERTY = "HelloEnabled";
        private bool _helloEnabled = true;

        public event PropertyChangedEventHandler PropertyChanged;

        public ProtectedString Password { get; private set; }

        public String Prompt {get;set;}

        public bool IsOwnPassword { get; set; }

        /// <summary>The database whose password is asked for; Windows Hello gives it back.</summary>
        public DatabaseModel DatabaseModel { get; set; }

        public bool IsOkEnabled
        {
            get { return _isOkEnabled; }
            private set
            {
                // PropertyChanged is raised only on a real change, so repeated key-ups with the
                // same state cause no rebinding.
                if (_isOkEnabled != value)
                {
                    _isOkEnabled = value;
                    NotifyPropertyChanged(IS_OK_ENABLED_PROPERTY);
                }
            }
        }

        public bool HelloEnabled
        {
            get {
                D.Func();
                return _helloEnabled;
            }
            // Unlike IsOkEnabled, this setter notifies even when the value is unchanged.
            set {
                D.Func(value);
                _helloEnabled = value;
                NotifyPropertyChanged(HELLO_ENABLED_PROPERTY);
            }
        }

        /// <summary>
        /// No change notification is raised for this value, so a binding sees only what it reads at
        /// evaluation; IsOwnPassword has to be set before that.
        /// </summary>
        public bool HelloVisible => MiscUtils.IsUwp() && IsOwnPassword;
 
        public EnterPasswordDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
            Prompt = StringModel.GetString("enter_password_prompt");
            // Both defaults are set after InitializeComponent, and a caller may overwrite them
            // before showing the dialog.
            IsOwnPassword = true;
        }


        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
            // Here, once the caller has set DatabaseModel.
            HelloEnabled = MiscUtils.IsUwp() && HelloModel.CanAuthenticate(DatabaseModel, true) && PremiumModel.Instance.IsPremium;
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Runs on every key release, so OK follows the box's content; clearing the box
            // disables it again.
            IsOkEnabled = !ProtectedString.IsNullOrEmpty(_passwordControl.Password);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            D.NoDebug();
            // Password is copied only here or on Hello success; a cancelled dialog leaves it null.
            Password = _passwordControl.Password;
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnHelloButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            SetAuthenticatingWithHello(true);
            // Input priority is below Render, so the disabled Hello button is drawn before the
            // synchronous Authenticate call runs on the UI thread.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() => {
                AuthenticateWithHello();
            }));
        }

        private void AuthenticateWithHello()
        {
            D.Func();
            String error;
            // Three outcomes: a password closes the dialog as accepted, an error text is shown in
            // a warning box, and neither leaves the dialog open with no message.
            ProtectedString password = HelloModel.Authenticate(DatabaseModel, out error);
            SetAuthenticatingWithHello(false);
            if (!ProtectedString.IsNullOrEmpty(password)) {
                Password = password;
                DialogResult = true;
            }
            else if (!String.IsNullOrEmpty(error)) {
                MessageBox.Show(error, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void SetAuthenticatingWithHello(bool isAuthenticating)
        {
            D.Func(isAuthenticating);
            // HelloEnabled is always the inverse of isAuthenticating, so after any attempt Hello
            // is re-enabled.
            if (isAuthenticating) {
                HelloEnabled = false;
            } else {
                HelloEnabled = true;
            }
        }


        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
