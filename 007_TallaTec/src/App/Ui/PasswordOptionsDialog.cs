/*
 * Options dialog that binds to itself for its title, tracks its window once the native handle
 * exists, and saves application settings on every close.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TallaTec.Properties;

namespace App.Ui {
    public sealed partial class PasswordOptionsDialog : Window {
        public PasswordOptionsDialog () {
            Log.Trace();

            InitializeComponent();

            DataContext = this;
        }

        public string WindowTitle {
            // The title joins the localized text to a fixed suffix from the string table.
            get => Localizer.GetString( StringTable.Get( -30446854 ) ) + StringTable.Get( -30447070 );
        }

        protected override void OnSourceInitialized ( EventArgs e ) {
            Log.Trace();

            // Calling base first means the window's source is initialized before
            // WindowHelper.Track gets the window.
            base.OnSourceInitialized( e );
            WindowHelper.Track( this );
        }

        private void OnActivated ( object sender, EventArgs e ) {
            Log.Trace();
        }

        private void OnClosing ( object sender, CancelEventArgs e ) {
            Log.Trace();

            // Saves whatever values Settings holds at closing time, whether the dialog was closed
            // by Apply or in any other way.
            Settings.Default.Save();
        }

        private void OnApplyClick ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            // Setting DialogResult on a window shown with ShowDialog also closes it, and the close
            // then runs OnClosing.
            DialogResult = true;
        }

        private void OnSimilarSymbolsReset ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            // The reset writes the same string table value into both alphabets and turns off
            // similar-character exclusion.
            Settings.Default.ExcludeSimilarCharacters = false;
            Settings.Default.SymbolsAlphabet = StringTable.Get( -30472614 );
            Settings.Default.SeparatorAlphabet = StringTable.Get( -30472614 );
        }
    }
}
