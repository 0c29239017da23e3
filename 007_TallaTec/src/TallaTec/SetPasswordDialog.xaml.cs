/*
 * Modal window for choosing a new password with a confirmation box. Each key-up copies the first
 * box into Password, announces PasswordString and revalidates both boxes. Validation drives
 * IsOkEnabled and Error for the bindings. OK only sets DialogResult to true; the caller then reads
 * Password.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TallaTec.Support;
using TallaTec.Strings;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for SetPasswordDialog.xaml
    /// </summary>
    public partial class SetPasswordDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Example: "abc" (3 chars) gets the length error, "abcd" passes the length rule.
        /// </summary>
        private const Int32 MIN_PASSWORD_LEN = 4;

        public const String PASSWORD_STRING_PROPERTY = "PasswordString";
        public ProtectedString Password { get; private set; }

        /// <summary>
        /// Null for a null or empty password; otherwise the plain text is produced through
        /// GetString on every read.
        /// </summary>
        public String PasswordString => !ProtectedString.IsNullOrEmpty(Password) ? Password.GetString() : null;

        public const String IS_OK_ENABLED_PROPERTY = "IsOkEnabled";
        private Boolean _isOkEnabled;

        public Boolean IsOkEnabled {
            get { return _isOkEnabled; }
            private set {
                if (_isOkEnabled != value)
                {
                    _isOkEnabled = value;
                    NotifyPropertyChanged(IS_OK_ENABLED_PROPERTY);
                }
            }
        }

        public const String ERROR_PROPERTY = "Error";
        private String _error;

        public String Error {
            get { return _error; }
            // Notifies only when the message really changes, including changes to or from null.
            set {
                if (_error != value)
                {
                    _error = value;
                    NotifyPropertyChanged(ERROR_PROPERTY);
                }
            } 
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SetPasswordDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
        }

        /// <summary>
        /// Rules are checked in order and the first match wins. With "abcd" and confirmation "ab"
        /// the result is a mismatch error; with an empty confirmation, OK stays disabled but no
        /// error is shown yet.
        /// </summary>
        private void ValidatePassword(ProtectedString password, ProtectedString confirmation) {
            if (ProtectedString.IsNullOrEmpty(password)) {
                IsOkEnabled = false;
                Error = null;
            } 
            else if (password.Length < MIN_PASSWORD_LEN) {
                IsOkEnabled = false;
                Error = StringModel.GetString("minimum_password_length_error");
            }
            else if (password != confirmation) {
                IsOkEnabled = false;
                Error = ProtectedString.IsNullOrEmpty(confirmation) ? null : StringModel.GetString("passwords_do_not_match_error");
            }
            else {
                IsOkEnabled = true;
                Error = null;
            }
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            // Password follows the first box even while invalid, so a cancelled dialog still holds
            // the last typed value; callers must check DialogResult.
            Password = _passwordControl.Password;
            NotifyPropertyChanged(PASSWORD_STRING_PROPERTY);
            ValidatePassword(_passwordControl.Password, _confirmControl.Password);
        }

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
