/*
 * Final step of the import wizard. On load it converts the chosen source into a fresh in-memory
 * XDatabase, opening each export file in turn, and lists progress in an observable log bound to
 * the page. Finish hands that database to the current database model. The model's completion event
 * closes the window, and its failure event re-enables Finish and shows a warning. The page
 * subscribes to both events in its constructor and unsubscribes when it unloads.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TallaTec.Imports;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Strings;

namespace TallaTec {
  /// <summary>
  /// Interaction logic for ImportLogPage.xaml
  /// </summary>
  public partial class ImportLogPage : Page {
    string?           _sourceName;
    string?[]?        _fileNames;
    XDatabase         _database;
    ObservableCollection<string> _log;

    public ImportLogPage(string? sourceName, string?[]? fileNames) {
      D.Func(sourceName);

      _sourceName = sourceName;
      _fileNames  = fileNames;

      InitializeComponent();

      _log      = new ObservableCollection<string>();
      _database = new XDatabase();

      DataContext = _log;

      DatabaseManager.CurrentDatabaseModelProxy.ImportDatabaseCompleted += OnImportDatabaseCompleted;
      DatabaseManager.CurrentDatabaseModelProxy.ImportDatabaseFailed    += OnImportDatabaseFailed;
    }

    void OnPageLoaded(object sender, RoutedEventArgs e) {
      D.Func();

      _log.Add(string.Format("{0} {1}", StringModel.GetString("source_prompt"), _sourceName));

      var format = ImportFormatFactory.Instance.GetFormat(_sourceName);
      // Reset runs before any conversion so that the format starts fresh for this import.
      format.Reset();
      format.ConvertionLogged += OnConvertionLogged;

      _log.Add(StringModel.GetString("conversion_started_message"));

      try {
        if(format.NeedsExportFiles) {
          foreach(var fileName in _fileNames) {
            _log.Add(string.Format("{0} {1}", StringModel.GetString("file_name_prompt"), fileName));

            using(var stream = File.OpenRead(fileName)) {
              // The file name without its extension goes along with the stream, so "Work.csv" is
              // passed as "Work".
              format.Convert(_database, stream, Path.GetFileNameWithoutExtension(fileName));
            }
          }
        }
        else {
          format.Convert(_database);
        }

        _log.Add(StringModel.GetString("conversion_completed_message"));
        // Finish is enabled only when every file converted without throwing. After an exception
        // the log shows its message and Finish is left unchanged.
        _finishButton.IsEnabled = true;
      }
      catch(Exception ex) {
        _log.Add(string.Format("{0}: {1}", StringModel.GetString("conversion_failed_message"), ex.Message));
      }
      finally {
        // Unsubscribing in finally stops this page's handler from receiving log lines from later
        // conversions, even after a failure.
        format.ConvertionLogged -= OnConvertionLogged;
      }
    }

    void OnPageUnloaded(object sender, RoutedEventArgs e) {
      D.Func();

      DatabaseManager.CurrentDatabaseModelProxy.ImportDatabaseCompleted -= OnImportDatabaseCompleted;
      DatabaseManager.CurrentDatabaseModelProxy.ImportDatabaseFailed    -= OnImportDatabaseFailed;
    }

    void OnConvertionLogged(string text) {
      _log.Add(text);
    }

    void OnCancelButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      Window.GetWindow(this).Close();
    }

    void OnFinishButtonClick(object sender, RoutedEventArgs e) {
      D.Func();

      // Finish is disabled and a wait cursor is shown until one of the two import events clears
      // the cursor.
      DatabaseManager.CurrentDatabaseModel.ImportDatabase(_database);
      _finishButton.IsEnabled = false;
      Mouse.OverrideCursor    = Cursors.Wait;
    }

    void OnImportDatabaseCompleted() {
      D.Func();

      Mouse.OverrideCursor = null;
      Window.GetWindow(this).Close();
    }

    void OnImportDatabaseFailed(string? error) {
      D.Func();

      _finishButton.IsEnabled = true;
      Mouse.OverrideCursor    = null;
      MessageBox.Show(error, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
    }
  }
}
