/*
 * The master password entry of the lock window and of the autofill authorization window. A right
 * password (or Windows Hello, when its setting is on, premium allows it and a device is there)
 * unlocks the main database and, when asked, the extra databases with their stored passwords; a
 * wrong one raises WrongPasswordEntered.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TallaTec.Database;
using TallaTec.Hello;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using WPFCustomMessageBox;

namespace TallaTec.Ui
{
    public partial class AuthenticationControl : UserControl
    {
        private static readonly DataSource DS = DataSourceFactory.GetMainSource();

        private bool _helloSetting;

        public bool ShouldLoadExtraDatabases { get; set; }

        public event Action ValidPasswordEntered;
        public event Action WrongPasswordEntered;

        public AuthenticationControl()
        {
            InitializeComponent();
            _databaseText.Text = DS.DatabaseModel.DisplayName;
            _unlockButton.Content = StringModel.GetString("ok_button");
            _helloButton.Visibility = Visibility.Collapsed;
        }

        public void SetHelloSetting(bool helloSetting)
        {
            _helloSetting = helloSetting;
            _helloButton.Visibility = CanUseHello() ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool CanUseHello()
        {
            return MiscUtils.IsUwp() && PremiumModel.Instance.IsPremium && HelloModel.CanAuthenticate(DS.DatabaseModel, _helloSetting);
        }

        public bool ShouldAuthenticateWithHello() => CanUseHello();

        public void SetFocusAsync()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => _passwordControl.Focus()));
        }

        public async void AuthenticateWithHelloAsync()
        {
            D.Func();

            string error = null;
            var password = await Task.Run(() => HelloModel.Authenticate(DS.DatabaseModel, out error));
            if (error != null)
            {
                CustomMessageBox.Show(Window.GetWindow(this), error, StringModel.GetString("error_title"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (!ProtectedString.IsNullOrEmpty(password))
            {
                Authenticate(password);
            }
        }

        private void Authenticate(ProtectedString password, bool typed = false)
        {
            D.Func();

            var databaseModel = DS.DatabaseModel;
            if (databaseModel.IsUnloaded)
            {
                databaseModel.LoadDatabase(password, false);
            }

            if (databaseModel.ValidatePassword(password))
            {
                _passwordControl.Reset();
                if (typed)
                {
                    UnlockModel.OnPasswordEntered();
                }
                if (ShouldLoadExtraDatabases)
                {
                    DatabaseManager.Instance.LoadExtraDatabases(true);
                }
                ValidPasswordEntered?.Invoke();
            }
            else
            {
                WrongPasswordEntered?.Invoke();
            }
        }

        private void OnUnlockButtonClick(object sender, RoutedEventArgs e)
        {
            var password = _passwordControl.Password;
            if (!ProtectedString.IsNullOrEmpty(password))
            {
                Authenticate(password, true);
            }
        }

        private void OnPasswordKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                OnUnlockButtonClick(sender, e);
            }
        }

        private void OnHelloButtonClick(object sender, RoutedEventArgs e)
        {
            AuthenticateWithHelloAsync();
        }
    }
}
