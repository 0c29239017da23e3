/*
 * Lock screen that asks for the password, or for Hello when the authorization control allows it,
 * before the window model is unlocked. While it is open the window keeps itself in the static
 * Instance, and it clears that on close. Hello is attempted when the window activates or returns
 * to the normal state. The exceptions are the first activation after an automatic lock, and a
 * single check after a user-initiated lock, which the static LockedByUser flag suppresses. Once
 * the stored count of wrong attempts reaches 3, the error offers to erase all data behind two
 * further confirmations.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TallaTec.Commands;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;

namespace TallaTec {
  /// <summary>
  /// Interaction logic for LockWindow.xaml
  /// </summary>
  public partial class LockWindow : Window {
    public static LockWindow? Instance { get; private set; }

    public static bool LockedByUser = false;

    public bool AutoLocked { get; set; }

    public LockWindow() {
      D.Func();

      Instance = this;

      InitializeComponent();

      _authorizationControl.SetHelloSetting(Settings.Default.Hello);
      _authorizationControl.ValidPasswordEntered += OnValidPasswordEntered;
      _authorizationControl.WrongPasswordEntered += OnWrongPasswordEntered;
    }

    void OnWindowActivated(object? sender, EventArgs e) {
      D.Func();

      // The first activation after an automatic lock triggers neither focus nor Hello. The flag is
      // then cleared so the next activation behaves normally.
      if(AutoLocked) {
        AutoLocked = false;
        return;
      }

      _authorizationControl.SetFocusAsync();

      if(ShouldAuthenticateWithHello()) {
        _authorizationControl.AuthenticateWithHelloAsync();
      }
    }

    public void CenterInScreen() {
      D.Func();

      // Centers the window in the work area, which excludes the taskbar. For example, a 1920-wide
      // area at Left 0 and a 400-wide window give Left 760.
      Left = (SystemParameters.WorkArea.Width  - Width)  / 2 + SystemParameters.WorkArea.Left;
      Top  = (SystemParameters.WorkArea.Height - Height) / 2 + SystemParameters.WorkArea.Top;
    }

    public void CenterInWindow(Window window) {
      D.Func();

      // For example, an owner 1000 wide at Left 100 and a 400-wide lock window give Left 400.
      Left = (window.Width  - Width)  / 2 + window.Left;
      Top  = (window.Height - Height) / 2 + window.Top;
    }

    void OnWindowStateChanged(object? sender, EventArgs e) {
      D.Func(WindowState);

      if(WindowState == WindowState.Normal) {
        _authorizationControl.SetFocusAsync();

        if(ShouldAuthenticateWithHello()) {
          _authorizationControl.AuthenticateWithHelloAsync();
        }
      }
    }

    bool ShouldAuthenticateWithHello() {
      // LockedByUser suppresses Hello for exactly one check and then resets, so the next
      // activation or restore can use Hello again.
      if(LockedByUser) {
        LockedByUser = false;
        return false;
      }

      return _authorizationControl.ShouldAuthenticateWithHello();
    }

    void OnWindowClosed(object? sender, EventArgs e) {
      D.Func();

      _authorizationControl.ValidPasswordEntered -= OnValidPasswordEntered;
      _authorizationControl.WrongPasswordEntered -= OnWrongPasswordEntered;

      Instance = null;

      // In portable mode, closing the lock window while still locked shuts the application down
      // rather than leaving it running locked.
      if(DatabaseModel.Instance.IsPortable && WindowModel.Instance.IsLocked) {
        Application.Current.Shutdown();
      }
    }

    void OnValidPasswordEntered() {
      D.Func();

      UnlockModel.Instance.OnUnlocked(true);
      WindowModel.Instance.Unlock();
    }

    void OnWrongPasswordEntered() {
      D.Func();

      if(!UnlockModel.OnWrongPasswordAttempt()) {
        ShowWrongPasswordError();
      }
    }

    void ShowWrongPasswordError() {
      D.Func();

      // Below 3 recorded attempts, only a warning is shown. From 3 on, the warning adds a
      // forgot-password note, and its OK button, labelled with the delete command, leads to
      // EraseData.
      if(Settings.Default.WrongPasswordAttempts < 3) {
        MessageBox.Show(StringModel.GetString("wrong_password_error"), StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
      }
      else {
        var result = CustomMessageBox.ShowOKCancel(
            string.Format("{0}\n\n{1}", StringModel.GetString("wrong_password_error"), StringModel.GetString("forgot_password_message")), StringModel.GetString("error_title"),
            StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"), MessageBoxImage.Warning);

        if(result == MessageBoxResult.OK) {
          EraseData();
        }
      }
    }

    void EraseData() {
      D.Func();

      // Erasing needs two more confirmations, and cancelling either one returns without erasing
      // anything.
      var result1 = MessageBox.Show(StringModel.GetString("erase_data_text"), "TallaTec", MessageBoxButton.OKCancel, MessageBoxImage.Stop);

      if(result1 == MessageBoxResult.OK) {
        var result2 = CustomMessageBox.ShowOKCancel(
            StringModel.GetString("delete_all_data_query"),
            "TallaTec", StringModel.GetString("delete_command"), StringModel.GetString("cancel_button"), MessageBoxImage.Question);

        if(result2 == MessageBoxResult.OK) {
          EraseDataModel.Instance.EraseData(false);
        }
      }
    }

    void OnExitAppCommand(object sender, ExecutedRoutedEventArgs e) {
      D.Func();

      App.ExitApp();
    }
  }
}
