/*
 * Modal dialog for entering a field name and choosing a field type from a fixed list. It is its
 * own binding source, so a caller reads FieldName and FieldType after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TallaTec {
  /// <summary>
  /// Interaction logic for EditFieldDialog.xaml
  /// </summary>
  public partial class EditFieldDialog : Window {
    private static readonly string[] TYPES = {
        "text", "number", "login", "password", "one_time_password", "expiry", "website", "email", "phone", "date",
        "pin", "secret", "application"
    };

    public string? FieldName { get; set; }
    public string? FieldType { get; set; }

    public List<string>? Types { get; private set; }

    public EditFieldDialog() {
      D.Func();

      // Populate fills Types and the default FieldType before DataContext is assigned, so the
      // bindings see them on their first read.
      Populate();

      InitializeComponent();

      DataContext = this;
    }

    protected override void OnSourceInitialized(EventArgs e) {
      D.Func();

      base.OnSourceInitialized(e);
      WindowExtensions.HideMinimizeAndMaximizeButtons(this);
    }

    void OnDialogActivated(object? sender, EventArgs e) {
      D.Func();
    }

    void Populate() {
      D.Func();

      Types     = new List<string>(TYPES);
      // Defaults to "text" only when no type has been set yet. A caller can still assign FieldType
      // afterwards.
      FieldType = FieldType ?? "text";
    }

    void OnOkButtonClick(object sender, RoutedEventArgs e) {
      // Setting DialogResult closes the modal window, and ShowDialog returns this value.
      DialogResult = true;
    }

    void OnCancelButtonClick(object sender, RoutedEventArgs e) {
      DialogResult = false;
    }
  }
}
