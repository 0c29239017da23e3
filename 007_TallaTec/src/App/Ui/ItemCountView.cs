/*
 * Shows the current count against the limit held by AppUnlock, hides itself once the count equals
 * the limit, and refreshes both values whenever AppUnlock signals a change while the control is
 * loaded.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace App.Ui {
    public sealed partial class ItemCountView : UserControl, INotifyPropertyChanged {

        public ItemCountView () {
            Log.Trace();

            InitializeComponent();

            // Binding to itself lets the markup bind directly to Text.
            DataContext = this;

            update_text();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private string msg;

        public string Text {
            get => msg;
            private set {
                // Notifies only on a real change, so identical refreshes raise no event.
                if (value != msg) {
                    msg = value;

                    on_property_changed( "Text" );
                }
            }
        }

        private void update_text () {
            Log.Trace();

            int current = AppUnlock.GetInstance().GetCount();

            int max = AppUnlock.GetInstance().GetLimit();

            Text = string.Format( StringTable.Get( -30442162 ), Localizer.GetString( StringTable.Get( -30441824 ) ), current, max );

            // For example, count 3 of limit 5 stays visible, while 5 of 5 collapses the control.
            Visibility = ( current == max ) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void HandleLoaded ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            // Only the constructor and this changed handler refresh the text, and the handler is
            // registered only between Loaded and Unloaded.
            AppUnlock.GetInstance().AddChangedHandler( update_text );
        }

        private void HandleUnloaded ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            AppUnlock.GetInstance().RemoveChangedHandler( update_text );
        }

        private void HandleButtonClick ( object sender, RoutedEventArgs e ) {
            Log.Trace();

            AppUnlock.GetInstance().Unlock(true);
        }

        private void on_property_changed ( string info ) {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            handler?.Invoke( this, new PropertyChangedEventArgs( info ) );
        }
    }
}
