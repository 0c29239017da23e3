/*
 * Rates a bound password off the UI thread and shows an estimated crack time together with four
 * coloured cells. Each Password change bumps a version counter, and the background result is
 * applied on the dispatcher only if no newer change came in meanwhile, so a slow rating of an
 * older password cannot overwrite a newer one. set_Strength raises notifications for Text and all
 * four cell brushes, and these compute their values from the stored strength each time they are
 * read.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace App.Ui {
    public sealed partial class PasswordStrengthView : UserControl, INotifyPropertyChanged {

        public PasswordStrengthView () {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PasswordInput is the change callback, so every new Password value starts a fresh rating.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register( "Password", typeof( string ),
                typeof( PasswordStrengthView ),
                new FrameworkPropertyMetadata( null,
                    FrameworkPropertyMetadataOptions.AffectsRender, PasswordInput ) );

        public string Password {
            get => (string)GetValue( PasswordProperty );

            set => SetValue(PasswordProperty, value);
        }

        private Passwords.PasswordStrength _password_strength;

        /// <summary>
        /// Incremented only in Password_Change and read back on the dispatcher, so the newest
        /// change always holds the highest number.
        /// </summary>
        private int _password_version;

        private Passwords.PasswordStrength get_Strength () {
            return _password_strength;
        }

        private void set_Strength ( Passwords.PasswordStrength value ) {
            if (_password_strength != value) {
                _password_strength = value;

                OnPropertyChanged( "Text" );

                // The brushes are computed properties with no backing field, so they must be
                // notified by hand whenever the strength changes.
                foreach (var property in new string[] { "Cell0Brush", "Cell1Brush", "Cell2Brush", "Cell3Brush" }) {
                    OnPropertyChanged( property );
                }
            }
        }

        public SolidColorBrush Cell0Brush => Cell_Brush( 0 );

        public SolidColorBrush Cell1Brush => Cell_Brush( 1 );

        public SolidColorBrush Cell2Brush => Cell_Brush( 2 );

        public SolidColorBrush Cell3Brush => Cell_Brush( 3 );

        /// <summary>
        /// A null strength, as set for an empty password, gives null text.
        /// </summary>
        public string Text => _password_strength == null
            ? null
            : string.Format( StringTable.Get( -30524261 ), Localizer.GetString( StringTable.Get( -30539560 ) ), FormatElapsed( _password_strength.GetCrackTime() ) );

        /// <summary>
        /// Compares the value with thresholds 60, 3600, 86400, 2678400, 32140800 and 3214080000 in
        /// turn; a value between two thresholds is divided by the lower one and rounded up, so 150
        /// gives ceil(150/60)=3 followed by a space and that band's localized unit. Values below 60
        /// and values of 3214080000 or more each get one fixed localized string.
        /// </summary>
        public static string FormatElapsed ( float entropy ) {
            var retVal = new System.Text.StringBuilder();

			var seconds = 60.0F;
			var minutes = seconds * 60F;
			var hours = minutes * 24F;
			var days = hours * 31F;
            var mounths = days * 12F;
            var years = mounths * 100F;

            if (entropy < seconds) {
                retVal.Append(Localizer.GetString(StringTable.Get(-30441590)));
            }
            else if (entropy < minutes) {
                retVal.Append((int)Math.Ceiling(entropy / seconds))
                    .Append(' ')
                    .Append(Localizer.GetString(StringTable.Get(-30526746)));
            }
            else if (entropy < hours) {
                retVal.Append((int)Math.Ceiling(entropy / minutes))
                    .Append(' ')
                    .Append(Localizer.GetString(StringTable.Get(-30526725)));
            }
            else if (entropy < days) {
                retVal.Append((int)Math.Ceiling(entropy / hours))
                    .Append(' ')
                    .Append(Localizer.GetString(StringTable.Get(-30524001)));
            }
            else if (entropy < mounths) {
                retVal.Append((int)Math.Ceiling(entropy / days))
                    .Append(' ')
                    .Append(Localizer.GetString(StringTable.Get(-30441569)));
            }
            else if (entropy < years) {
                retVal.Append((int)Math.Ceiling(entropy / mounths))
                    .Append(' ')
                    .Append(Localizer.GetString(StringTable.Get(-30441487)));
            }
            else
            {
                retVal.Append(Localizer.GetString(StringTable.Get(-30441536)));
            }

            return retVal.ToString();
        }

        private SolidColorBrush Cell_Brush ( int n ) {
            // Grey is used when no strength is set, and for any level outside 0 to 4, since the
            // switch then leaves this value.
            uint retVal = 0x9E9E9E;

            if (get_Strength() != null) {
                int level = get_Strength().GetLevel();

                // Cell 0 is always coloured once a strength exists, and any other cell only when
                // its index is below the level; for example, level 2 colours cells 0 and 1 amber
                // and leaves 2 and 3 grey, and level 0 colours only cell 0 red.
                if (n > 0 && n >= level) {
                    retVal = 0x9E9E9E;
                }
                else {
                    switch (level)
						{
							case 0:
							case 1:
								retVal = 0xE63B2E;
								break;
							case 2:
								{
									retVal = 0xF9A825;

									break;
								}
							case 3:
							case 4:
							{
								retVal = 0x4CAF50;

								break;
							}
                    }
                }
            }

            // A new brush is built on every read of a cell property.
            return new SolidColorBrush( ColorParser.ToColor( retVal ) );
        }

        private static void PasswordInput ( DependencyObject @this, DependencyPropertyChangedEventArgs args ) {
            ( @this as PasswordStrengthView )?.Password_Change();
        }

        private void Password_Change () {
            var password = Password;
            // Taken on the UI thread before any rating starts, so the lambda keeps the version of
            // this particular change.
            var version = ++_password_version;

            // An empty or null password clears the strength at once, and since the counter was
            // already bumped, any rating still running for an earlier password is discarded.
            if (string.IsNullOrEmpty( password ))
                set_Strength( null );
            else {
                Task.Run( () => {
                    var value = Passwords.PasswordStrength.Try_Password( password );

                    // The version check runs on the UI thread; if the password has changed since
                    // this rating started, the result is dropped.
                    Dispatcher?.BeginInvoke( new Action( () => { if (version == _password_version) set_Strength( value ); } ), DispatcherPriority.Loaded );
                } );
            }
        }

        private void OnPropertyChanged ( string info ) {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            handler?.Invoke( this, new PropertyChangedEventArgs( info ) );
        }
    }
}
