/*
 * Runs the chosen import format against the user's files as soon as the page loads, showing each
 * step in a log list. When the user finishes, it hands the filled database to the shared
 * export/import model. The constructor builds an empty XDatabase and subscribes to the model's
 * completion and failure events, and the Loaded handler converts into that database. Finish starts
 * the import, and the two event handlers end it either by closing the window or by re-enabling
 * Finish; Unloaded removes the model subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Imports;
using TallaTec.Models;

namespace TallaTec
{
    public partial class ConversionLogPage : Page
    {
        /// <summary>
        /// fileNames may be null; it is read only when the format reports NeedsExportFiles.
        /// </summary>
        public ConversionLogPage(String sourceName, String[] fileNames)
        {
            D.Func(sourceName);
            _sourceName = sourceName;
            _fileNames = fileNames;
            InitializeComponent();
            _log = new ObservableCollection<String>();
            _database = new XDatabase();
            // The log collection is the binding source, so each Add shows up in the page's list.
            DataContext = _log;
            // The model is a shared instance that outlives the page; these handlers are removed in
            // OnPageUnloaded so the model stops calling a discarded page.
            ExportImportModel.Instance.ImportDatabaseCompleted += OnImportDatabaseCompleted;
            ExportImportModel.Instance.ImportDatabaseFailed += OnImportDatabaseFailed;
        }

        private void OnPageLoaded(Object sender, RoutedEventArgs e)
        {
            D.Func();
            _log.Add(String.Format("{0} {1}", Strings.StringModel.GetString("source_prompt"), _sourceName));
            ImportFormat format = ImportFormatFactory.Instance.GetFormat(_sourceName);
            // Reset runs before subscribing and converting, so per-run state kept on the format
            // object (such as label caches) starts empty for this conversion.
            format.Reset();
            format.ConvertionLogged += OnConvertionLogged;
            _log.Add(Strings.StringModel.GetString("conversion_started_message"));
            try
            {
                // File-based formats get one stream per selected file, tagged with the file name
                // minus its extension; other formats convert with the database alone.
                if (format.NeedsExportFiles)
                {
                    foreach (String fileName in _fileNames)
                    {
                        _log.Add(String.Format("{0} {1}", Strings.StringModel.GetString("file_name_prompt"), fileName));
                        using (System.IO.Stream stream = System.IO.File.OpenRead(fileName))
                        {
                            format.Convert(_database, stream, System.IO.Path.GetFileNameWithoutExtension(fileName));
                        }
                    }
                }
                else
                {
                    format.Convert(_database);
                }
                _log.Add(Strings.StringModel.GetString("conversion_completed_message"));
                // When any Convert throws, this line is skipped, so this method never enables
                // Finish for a partly converted database.
                _finishButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                _log.Add(String.Format("{0}: {1}", Strings.StringModel.GetString("conversion_failed_message"), ex.Message));
            }
            // Unsubscribing after either outcome keeps this page from receiving log lines from
            // later uses of the same format object.
            format.ConvertionLogged -= OnConvertionLogged;
        }

        private void OnPageUnloaded(Object sender, RoutedEventArgs e)
        {
            D.Func();
            ExportImportModel.Instance.ImportDatabaseCompleted -= OnImportDatabaseCompleted;
            ExportImportModel.Instance.ImportDatabaseFailed -= OnImportDatabaseFailed;
        }

        private void OnConvertionLogged(String text)
        {
            _log.Add(text);
        }

        private void OnBackButtonClick(Object sender, RoutedEventArgs e)
        {
            D.Func();
            NavigationService.GoBack();
        }

        private void OnFinishButtonClick(Object sender, RoutedEventArgs e)
        {
            D.Func();
            ExportImportModel.Instance.ImportDatabase(_database);
            // The button stays disabled and the wait cursor stays set until one of the two model
            // events below undoes them.
            _finishButton.IsEnabled = false;
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        }

        private void OnImportDatabaseCompleted()
        {
            D.Func();
            System.Windows.Input.Mouse.OverrideCursor = null;
            // Success closes the whole host window, not just this page.
            System.Windows.Window.GetWindow(this).Close();
        }

        private void OnImportDatabaseFailed(String error)
        {
            D.Func();
            // Failure restores Finish so the user can retry the import with the same converted
            // database.
            _finishButton.IsEnabled = true;
            System.Windows.Input.Mouse.OverrideCursor = null; 
            MessageBox.Show(error, Strings.StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private readonly String _sourceName;
        private readonly String[] _fileNames;
        private readonly XDatabase _database;
        private readonly ObservableCollection<String> _log;
    }
}
