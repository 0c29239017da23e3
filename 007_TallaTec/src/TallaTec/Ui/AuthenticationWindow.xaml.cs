/*
 * Shows a topmost window where the user must authenticate before autofill may proceed, hosting an
 * authentication control whose valid and wrong password events drive the outcome. On load it
 * activates itself, focuses the control and may start Hello authentication. However the window
 * closes, the Closed handler reports the outcome to the autofill handler as a RottenBool built
 * from the result and AUTH_RESULT_VALIDITY, unhooks the events and clears Instance.
 */
using System;
using System.Windows;
using TallaTec.Autofill;
using TallaTec.Ui;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Ui {
  /// <summary>
  /// Логика взаимодействия для AuthenticationWindow.xaml
  /// </summary>
  public partial class AuthenticationWindow : Window {

    private const int AUTH_RESULT_VALIDITY = 30;

    /// <summary>
    /// Set in the constructor and cleared in OnWindowClosed, so it points at the most recently
    /// created window until that window closes.
    /// </summary>
    public static AuthenticationWindow Instance { get; private set; }

    /// <summary>
    /// Stays false unless a valid password arrives, so closing the window any other way reports a
    /// failed authorization.
    /// </summary>
    private bool _result;

    public AuthenticationWindow() {
      D.Func();
      Instance = this;
      Topmost = true;

      InitializeComponent();

      _authenticationControl.ShouldLoadExtraDatabases = true;
      _authenticationControl.SetHelloSetting(Properties.Settings.Default.HelloForAutofill);
      _authenticationControl.ValidPasswordEntered += OnValidPasswordEntered;
      _authenticationControl.WrongPasswordEntered += OnWrongPasswordEntered;
    }

    private void OnWindowLoaded(object sender, RoutedEventArgs e) {
      D.Func();
      Activate();
      _authenticationControl.SetFocusAsync();

      if (ShouldAuthenticateWithHello()) {
        _authenticationControl.AuthenticateWithHelloAsync();
      }

      ThemeUtils.OnWindowLoaded(this);
    }

    private bool ShouldAuthenticateWithHello() {
      return _authenticationControl.ShouldAuthenticateWithHello();
    }

    private void OnWindowClosed(object sender, EventArgs e) {
      D.Func();
      Topmost = false;
      // Runs on every close path, so the handler receives a result whether the user authenticated
      // or dismissed the window.
      AutofillService.Instance.Handler.SetAuthorizationResult(new RottenBool(_result, AUTH_RESULT_VALIDITY));
      _authenticationControl.ValidPasswordEntered -= OnValidPasswordEntered;
      _authenticationControl.WrongPasswordEntered -= OnWrongPasswordEntered;
      Instance = null;
    }

    private void OnValidPasswordEntered() {
      D.Func();
      // Must be set before Close, because Close raises Closed, and OnWindowClosed reads _result
      // there.
      _result = true;
      UnlockModel.Instance.OnUnlocked(false);
      Close();
    }

    /// <summary>
    /// A wrong password only shows a warning and leaves the window open, so the user can try again.
    /// </summary>
    private void OnWrongPasswordEntered() {
      D.Func();
      ShowWrongPasswordError();
    }

    private void ShowWrongPasswordError() {
      D.Func();
      WPFCustomMessageBox.CustomMessageBox.Show(this, Strings.StringModel.GetString("wrong_password_error"),
        Strings.StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
    }
  }
}
