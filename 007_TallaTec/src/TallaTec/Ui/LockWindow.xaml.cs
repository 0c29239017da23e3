/*
 * Lock screen that hosts the authentication control and reacts to the valid-password and
 * wrong-password events the constructor subscribes to, removing them again when the window closes.
 * Activating the window or restoring it to Normal refocuses the input and may start Windows Hello.
 * The AutoLocked flag skips one activation, and the static LockedByUser flag suppresses Hello
 * once. A valid password unlocks the models. A wrong one goes first to UnlockModel, then to an
 * error box that, once the stored attempt count reaches 3, also offers to erase all data behind
 * two more confirmations.
 */
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WPFCustomMessageBox;

namespace TallaTec.Ui {
    public partial class LockWindow : Window {
        /// <summary>
        /// Read and cleared by ShouldAuthenticateWithHello, so after a manual lock the first
        /// activation or restore does not start Hello on its own; later ones do.
        /// </summary>
        public static bool LockedByUser;

        /// <summary>
        /// Assigned in the constructor and set to null in OnWindowClosed, so it is non-null only
        /// while a lock window is open.
        /// </summary>
        public static LockWindow Instance { get; private set; }

        public bool AutoLocked { get; set; }

        public LockWindow() {
            D.Func();
            Instance = this;
            InitializeComponent();

            // The texture chosen in Options (Appearance), tiled behind the password entry.
            var texture = new BitmapImage(new Uri(AppearanceModel.Textures[Settings.Default.LockScreenTexture]));
            Background = new ImageBrush(texture) {
                TileMode = TileMode.Tile, ViewportUnits = BrushMappingMode.Absolute, Viewport = new Rect(0, 0, texture.Width, texture.Height)
            };

            // Extra databases are requested only when IsDefaultDatabase reports false.
            _authenticationControl.ShouldLoadExtraDatabases = !EntryStateModel.IsDefaultDatabase("");
            _authenticationControl.SetHelloSetting(Settings.Default.Hello);
            _authenticationControl.ValidPasswordEntered += OnValidPasswordEntered;
            _authenticationControl.WrongPasswordEntered += OnWrongPasswordEntered;
        }

        private void OnWindowActivated(object sender, EventArgs e) {
            D.Func();
            // One-shot: after an automatic lock, the first activation only clears the flag and
            // skips both focusing and Hello; the next activation behaves normally.
            if (AutoLocked) {
                AutoLocked = false;
                return;
            }

            _authenticationControl.SetFocusAsync();

            if (ShouldAuthenticateWithHello()) {
                _authenticationControl.AuthenticateWithHelloAsync();
            }
        }

        private void OnWindowStateChanged(object sender, EventArgs e) {
            D.Func(WindowState);
            // Only a restore to Normal refocuses the input and may start Hello; minimizing or
            // maximizing does nothing here.
            if (WindowState == WindowState.Normal) {
                _authenticationControl.SetFocusAsync();

                if (ShouldAuthenticateWithHello()) {
                    _authenticationControl.AuthenticateWithHelloAsync();
                }
            }
        }

        private bool ShouldAuthenticateWithHello() {
            // Returns false once and resets the flag, so the next call defers to the control's own
            // check.
            if (LockedByUser) {
                LockedByUser = false;
                return false;
            }

            return _authenticationControl.ShouldAuthenticateWithHello();
        }

        private void OnWindowClosed(object sender, EventArgs e) {
            D.Func();
            // Removes the handlers added in the constructor and clears Instance, so other code no
            // longer reaches a closed window.
            _authenticationControl.ValidPasswordEntered -= OnValidPasswordEntered;
            _authenticationControl.WrongPasswordEntered -= OnWrongPasswordEntered;
            Instance = null;

            // In portable mode, closing this window while the model is still locked shuts down the
            // whole application.
            if (DatabaseUtils.IsPortable && WindowModel.Instance.IsLocked) {
                Application.Current.Shutdown();
            }
        }

        private void OnValidPasswordEntered() {
            D.Func();
            UnlockModel.Instance.OnUnlocked(true);
            WindowModel.Instance.Unlock();
        }

        private void OnWrongPasswordEntered() {
            D.Func();
            // A true result from UnlockModel means no error dialog is shown here.
            if (!UnlockModel.OnWrongPasswordAttempt()) {
                ShowWrongPasswordError();
            }
        }

        private void ShowWrongPasswordError() {
            D.Func();
            // The stored count picks the dialog: at 2 only the plain OK error appears; at 3 or
            // more the forgot-password text is added, and the OK button becomes a delete command
            // that leads to EraseData.
            if (Settings.Default.WrongPasswordAttempts < 3) {
                CustomMessageBox.Show(this, StringModel.GetString("wrong_password_error"), StringModel.GetString("error_title"),
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            string message = string.Format("{0}\n\n{1}", StringModel.GetString("wrong_password_error"), StringModel.GetString("forgot_password_message"));

            if (CustomMessageBox.ShowOKCancel(this, message, StringModel.GetString("error_title"),
                    StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"), MessageBoxImage.Exclamation) == MessageBoxResult.OK) {
                EraseData();
            }
        }

        private void EraseData() {
            D.Func();
            // Erasing needs two separate OK answers; cancelling or closing either box leaves the
            // data in place.
            if (CustomMessageBox.Show(this, StringModel.GetString("erase_data_text"), MiscUtils.GetAppName(),
                    MessageBoxButton.OKCancel, MessageBoxImage.Hand) != MessageBoxResult.OK) {
                return;
            }

            if (CustomMessageBox.ShowOKCancel(this, StringModel.GetString("delete_all_data_query"), MiscUtils.GetAppName(),
                    StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"), MessageBoxImage.Question) == MessageBoxResult.OK) {
                EraseDataModel.Instance.EraseData(false);
            }
        }

        private void OnExitAppCommand(object sender, ExecutedRoutedEventArgs e) {
            D.Func();
            App.ExitApp();
        }

        private void OnWindowLoaded(object sender, RoutedEventArgs e) {
            D.Func();
            ThemeUtils.OnWindowLoaded(this);
        }
    }
}
