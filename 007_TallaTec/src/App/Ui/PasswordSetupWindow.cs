/*
 * Collects a new password twice and lets the caller read it after the dialog closes. Each key-up
 * copies the first box into Password, notifies bindings, and reruns Validate on both boxes.
 * Validate sets IsOkEnabled and Error, and those setters notify only when the value really
 * changes. OK and Cancel just set DialogResult, so Validate alone decides whether OK can be
 * accepted.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace App.Ui
{
    public sealed partial class PasswordSetupWindow : Window, INotifyPropertyChanged
    {
        public SecurePassword Password
        {
            get
            {
                return this.password;
            }

            private set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// Returns null rather than an empty string for a null or empty password, and is recomputed
        /// on each read.
        /// </summary>
        public string PasswordString
        {
            get
            {
                if (!SecurePassword.IsNullOrEmpty(this.Password))
                {
                    return this.Password.GetString();
                }
                return null;
            }
        }

        /// <summary>
        /// Starts false and becomes true only in the last branch of Validate.
        /// </summary>
        public bool IsOkEnabled
        {
            get
            {
                return this.isOkEnabled;
            }

            private set
            {
                if (this.isOkEnabled != value)
                {
                    this.isOkEnabled = value;
                    this.OnPropertyChanged(StringTable.Get(-30538020));
                }
            }
        }

        public string Error
        {
            get
            {
                return this.error;
            }

            set
            {
                if (this.error != value)
                {
                    this.error = value;
                    this.OnPropertyChanged(StringTable.Get(-30445578));
                }
            }
        }

        public PasswordSetupWindow()
        {
            Log.Trace();
            this.InitializeComponent();
            base.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Trace();
            base.OnSourceInitialized(e);
            WindowHelper.Setup(this);
        }

        private void OnActivated(object sender, EventArgs e)
        {
            Log.Trace();
        }

        /// <summary>
        /// Checks run in order and the first failing one decides. Empty input disables OK with no
        /// error. A password of 1 to 3 characters shows the too-short error even when the
        /// confirmation matches. A mismatch shows an error only once the confirmation is non-empty,
        /// so a 4-character password with an empty confirmation gives IsOkEnabled false and Error
        /// null.
        /// </summary>
        private void Validate(SecurePassword newPassword, SecurePassword confirmation)
        {
            if (SecurePassword.IsNullOrEmpty(newPassword))
            {
                this.IsOkEnabled = false;
                this.Error = null;
                return;
            }
            if (newPassword.Length < 4)
            {
                this.IsOkEnabled = false;
                this.Error = Localizer.Translate(StringTable.Get(-30442383));
                return;
            }
            if (newPassword != confirmation)
            {
                this.IsOkEnabled = false;
                this.Error = (SecurePassword.IsNullOrEmpty(confirmation) ? null : Localizer.Translate(StringTable.Get(-30442411)));
                return;
            }
            this.IsOkEnabled = true;
            this.Error = null;
        }

        /// <summary>
        /// Reads both boxes on every key-up, so the result is the same whichever box raised the
        /// event. Password always tracks the first box only.
        /// </summary>
        private void OnPasswordKeyUp(object sender, KeyEventArgs e)
        {
            this.Password = this.NewPasswordBox.Password;
            this.OnPropertyChanged(StringTable.Get(-30442058));
            this.Validate(this.NewPasswordBox.Password, this.ConfirmPasswordBox.Password);
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(true);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = new bool?(false);
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private SecurePassword password;

        private bool isOkEnabled;

        private string error;
    }
}
