/*
 * Dialog that generates a password from the length and type stored in application settings and
 * binds its display to itself. It regenerates the password whenever the length slider, the type
 * radio buttons or the options dialog change. Length writes straight into Settings.Default and
 * raises a change notification for LengthText, which is the localized prompt followed by the
 * length. Accepting the dialog records the current password in the generator's history. Settings
 * are saved whenever the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Strings;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Double = System.Double;
using Math = System.Math;

namespace TallaTec {
  /// <summary>
  /// Interaction logic for GeneratePasswordDialog.xaml
  /// </summary>
  public partial class GeneratePasswordDialog : Window, INotifyPropertyChanged {
    public const string PASSWORD_PROPERTY    = "Password";
    public const string LENGTH_TEXT_PROPERTY = "LengthText";

    string? _password;

    public string? Password {
      get => _password;
      set {
        if(_password != value) {
          _password = value;
          NotifyPropertyChanged(PASSWORD_PROPERTY);
        }
      }
    }

    public string LengthText => string.Format("{0} {1}", StringModel.GetString("length_prompt"), Settings.Default.PasswordLength);

    public int Length {
      get => Settings.Default.PasswordLength;
      set {
        Settings.Default.PasswordLength = value;
        NotifyPropertyChanged(LENGTH_TEXT_PROPERTY);
      }
    }

    public int MaxLength => 64;
    public int MinLength => 8;

    public string? OkButton { get; set; }

    public GeneratePasswordDialog() {
      D.Func();

      InitializeComponent();

      OkButton    = StringModel.GetString("ok_button");
      DataContext = this;
      // Clamps the stored length into 8..64, so a stored 100 becomes 64 and a stored 4 becomes 8.
      // Going through the setter also refreshes LengthText.
      Length      = Math.Max(Math.Min(MaxLength, Settings.Default.PasswordLength), MinLength);
    }

    protected override void OnSourceInitialized(EventArgs e) {
      D.Func();

      base.OnSourceInitialized(e);
      WindowExtensions.HideMinimizeAndMaximizeButtons(this);
    }

    void OnDialogActivated(object? sender, EventArgs e) {
      D.Func();
    }

    public void UpdatePassword() {
      D.Func();

      // Reads length and type from settings rather than from fields, so any change to those
      // settings must be followed by this call for the shown password to match.
      Password = PasswordGenerator.Instance.GetPassword(Settings.Default.PasswordLength, Settings.Default.PasswordType);
    }

    void OnOkButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      PasswordGenerator.Instance.AddToHistory(Password);
      DialogResult = true;
    }

    void OnRefreshButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      UpdatePassword();
    }

    /// <summary>
    /// Maps a type code to a display name. Code 1 and any unknown code give "Letters &amp;
    /// numbers".
    /// </summary>
    string GetTypeName(int type) {
      switch(type) {
      case 0: return "Memorable";
      case 2: return "Random";
      case 3: return "Numbers_text";
      }

      return "Letters & numbers";
    }

    void OnCancelButtonClick(object sender, RoutedEventArgs e) {
      DialogResult = false;
    }

    void OnOptionsButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      var dialog = new PasswordOptionsDialog();
      dialog.Owner = Window.GetWindow(this);
      dialog.ShowDialog();
      // The options dialog is modal, so the password is regenerated only after it closes, picking
      // up any settings it changed.
      UpdatePassword();
    }

    void OnLengthChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
      D.Func();

      UpdatePassword();
    }

    void OnRadioButtonChecked(object sender, RoutedEventArgs e) {
      D.Func();

      UpdatePassword();
    }

    void OnDialogClosing(object? sender, CancelEventArgs e) {
      D.Func();

      // Saves the length and other settings changed while the dialog was open, whether the user
      // accepted or cancelled.
      Settings.Default.Save();
    }

    void NotifyPropertyChanged(string propertyName) {
      if(PropertyChanged != null) {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
  }
}
