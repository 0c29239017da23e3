/*
 * Navigation window that hosts the import wizard pages. Once its native window exists it hides the
 * minimize and maximize buttons, and the pages drive navigation themselves.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using TallaTec.Imports;
using TallaTec.Models;

namespace TallaTec {
  /// <summary>
  /// Interaction logic for ImportDialog.xaml
  /// </summary>
  public partial class ImportDialog : NavigationWindow {
    public ImportDialog() {
      D.Func();

      InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e) {
      D.Func();

      base.OnSourceInitialized(e);
      WindowExtensions.HideMinimizeAndMaximizeButtons(this);
    }

    void OnDialogActivated(object? sender, EventArgs e) {
      D.Func();
    }
  }
}
