/*
 * Runs an import through the adapter created for the given name as soon as the page loads, and
 * lists progress and adapter log lines in an observable collection that serves as the page's data
 * context. Parsing fills one shared import context, and the import button is enabled only after
 * every import call succeeds; pressing it hands that context to the event bus. The bus later
 * reports finished or failed, which closes the window or shows a warning; those two handlers are
 * added in the constructor and removed on unload.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace App.Ui {
    public sealed partial class ImportProgressPage : Page {
        private string _name;

        private string[] _paths;

        /// <summary>
        /// Filled by the adapter's Import calls in _loaded, and later passed as is to StartImport
        /// in _import, so both steps must see the same instance.
        /// </summary>
        private ImportContext _context;

        /// <summary>
        /// Doubles as the data context, so every Add here, from the page or from the adapter's log
        /// callback, shows up in the bound list.
        /// </summary>
        private ObservableCollection<string> _messages;

        public ImportProgressPage ( string name, string[] paths ) {
            Log.Trace( name );

            _name = name;

            _paths = paths;

            InitializeComponent();

            _messages = new System.Collections.ObjectModel.ObservableCollection<string>();

            _context = new ImportContext();

            DataContext = _messages;

            // Subscribed at construction rather than on load, and removed again only in _unloaded.
            EventBus.GetInstance().AddImportFinishedHandler( _close );

            EventBus.GetInstance().AddImportFailedHandler( _error );
        }


        private void _loaded ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            _messages.Add( string.Format( StringTable.Get( -30524261 ), Localizer.GetString( StringTable.Get( -30532282 ) ), _name ) );

            AttachmentModel2 adapter = AttachmentFactory.GetInstance().Create( _name );

            adapter.Initialize();

            // The log handler forwards adapter messages into the list while importing, and it is
            // detached after the try block so both the success and failure paths remove it.
            adapter.AddLogHandler( _log );


            _messages.Add( Localizer.GetString( StringTable.Get( -30532262 ) ) );

            try {
                // File-based adapters read each path in order from its own stream, which is
                // disposed before the next file opens, with the file name minus extension as the
                // third argument; other adapters ignore _paths and import straight into the
                // context.
                if (adapter.UsesFiles()) {
                    foreach (var file in _paths) {
                        _messages.Add( string.Format( StringTable.Get( -30524261 ), Localizer.GetString( StringTable.Get( -30531907 ) ), file ) );

                        using (var stream = File.OpenRead( file )) {
                            adapter.Import( _context, stream, Path.GetFileNameWithoutExtension( file ) );
                        }
                    }
                }
                else {
                    adapter.Import( _context );
                }

                _messages.Add( Localizer.GetString( StringTable.Get( -30531950 ) ) );

                // Reached only if every Import call returned; an exception skips this, adds the
                // formatted error text to the list and leaves the button disabled.
                importButton.IsEnabled = true;
            }
            catch (Exception exception) {
                _messages.Add( string.Format( StringTable.Get( -30531849 ), Localizer.GetString( StringTable.Get( -30531900 ) ), exception.Message ) );
            }

            adapter.RemoveLogHandler( _log );
        }

        private void _unloaded ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            EventBus.GetInstance().RemoveImportFinishedHandler( _close );

            EventBus.GetInstance().RemoveImportFailedHandler( _error );
        }

        private void _log ( string message ) {
            _messages.Add( message );
        }

        private void _cancel ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            var window = Window.GetWindow( this );

            window?.Close();
        }

        private void _import ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            EventBus.GetInstance().StartImport( _context );

            // Disabled so a second StartImport cannot be sent while one is running; _error enables
            // it again, and _close ends the page instead.
            importButton.IsEnabled = false;

            // The wait cursor stays set until the bus calls _close or _error, and both of these
            // clear it.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        private void _close () {
            Log.Trace();

            Mouse.OverrideCursor = null;

            Window.GetWindow( this ).Close();
        }

        private void _error ( string message ) {
            Log.Trace();

            importButton.IsEnabled = true;

            Mouse.OverrideCursor = null;

            MessageBox.Show( message, Localizer.GetString( StringTable.Get( -30524465 ) ), MessageBoxButton.OK, MessageBoxImage.Warning );
        }
    }
}
