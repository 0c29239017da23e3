/*
 * First step of the import wizard. It shows the export instructions of the chosen source format.
 * On Next it either asks for export files through an open-file dialog or goes straight to the log
 * page when the format needs none. The source name is kept so the same format can be looked up
 * again when the user moves on.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TallaTec.Imports;

namespace TallaTec {
  /// <summary>
  /// Interaction logic for ImportInstructionsPage.xaml
  /// </summary>
  public partial class ImportInstructionsPage : Page {
    string? _sourceName;

    public ImportInstructionsPage(string? sourceName) {
      D.Func(sourceName);

      InitializeComponent();

      _sourceName = sourceName;

      var format = ImportFormatFactory.Instance.GetFormat(sourceName);
      DataContext = format.ExportInstruction;
    }

    void OnBackButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      NavigationService.GoBack();
    }

    void OnNextButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      var format = ImportFormatFactory.Instance.GetFormat(_sourceName);

      if(format.NeedsExportFiles) {
        var dialog = new OpenFileDialog();
        dialog.DefaultExt  = format.DefaultExt;
        dialog.Multiselect = format.Multiselect;
        // The filter text depends on DefaultExt: with ".csv" it becomes "<source> export files
        // (.csv)|*.csv".
        dialog.Filter      = string.Format("{0} export files ({1})|*{1}", _sourceName, format.DefaultExt);

        // Cancelling the file dialog leaves the user on this page.
        if(dialog.ShowDialog() == true) {
          var page = new ImportLogPage(_sourceName, dialog.FileNames);
          NavigationService.Navigate(page);
        }
      }
      else {
        var page = new ImportLogPage(_sourceName, null);
        NavigationService.Navigate(page);
      }
    }
  }
}
