/*
 * Chooses one of four display modes for an entry icon from the bound IconData: 3 custom image, 2
 * website icon (split into low and high resolution at width 48), 1 downloading, 0 symbol.
 * CalculateState runs on every IconData change and tries the custom bytes first, then the website
 * icon from WebsiteIconModel; if a download is pending it subscribes to icon-changed events, and
 * WebsiteIconChanged queries again when the matching site reports. Setting State raises
 * notifications for a fixed list of property names through CheckIcon.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using TallaTec.Models;
using TallaTec.Properties;

namespace App.Ui {
    public sealed partial class WebsiteIconView : UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public WebsiteIconView () {
            InitializeComponent();
        }

        /// <summary>
        /// DataChanged recomputes the state whenever a new IconData value is set.
        /// </summary>
        public static readonly DependencyProperty IconDataProperty = DependencyProperty.Register
        ( "IconData", typeof( Data ), typeof( WebsiteIconView ), new UIPropertyMetadata( new Data(), DataChanged ) );

        public Data IconData {
            get { return (Data)GetValue( IconDataProperty ); }
            set { SetValue( IconDataProperty, value ); }
        }

        public class Data {
            public  Data () {
                // The default sets UseWebsiteIcon to false instead of null, so a default Data
                // never falls back to the global setting and, having no custom icon, ends in state
                // 0.
                Symbol = StringTable.Get( -30526633 );
                Color = StringTable.Get( -30526299 );
                Website = null;
                UseWebsiteIcon = false;
                CustomIcon = null;
            }

            /// <summary>
            /// Passing null for useWebsiteIcon defers to Settings.Default.UseWebsiteIcons through
            /// ResolveUseWebsiteIcon.
            /// </summary>
            public Data ( string symbol, string color, string website, Boolean? useWebsiteIcon, byte[] customIcon ) {
                Symbol = symbol;
                Color = color;
                Website = website;
                UseWebsiteIcon = useWebsiteIcon;
                CustomIcon = customIcon;
            }

            public string Symbol {
                get;
                set;
            }

            public string Color {
                get;
                set;
            }

            public string Website {
                get;
                set;
            }

            public Boolean? UseWebsiteIcon {
                get;
                set;
            }

            public byte[] CustomIcon {
                get;
                set;
            }

            /// <summary>
            /// CustomIcon is compared byte by byte through the structural comparer, so two separate
            /// arrays with the same content count as equal; objects that are not Data use base
            /// equality.
            /// </summary>
            public override bool Equals ( object obj ) {
                if (obj is Data data) {
                    return Color == data.Color &&
                           Symbol == data.Symbol &&
                           Website == data.Website &&
                           UseWebsiteIcon == data.UseWebsiteIcon &&
                           StructuralComparisons.StructuralEqualityComparer.Equals( CustomIcon, data.CustomIcon );
                }

                return base.Equals( obj );
            }

            public override int GetHashCode () {
                return base.GetHashCode();
            }
        }

        private static void DataChanged ( DependencyObject d, DependencyPropertyChangedEventArgs e ) {
            if (d is WebsiteIconView icon) {
                icon.CalculateState();
            }
        }

        public Visibility CustomIconVisibility => State == 3 ? Visibility.Visible : Visibility.Collapsed;

        private BitmapSource _customIcon;

        public BitmapSource CustomIcon {
            get => _customIcon;
            set => _customIcon = value;
        }

        public Visibility SymbolVisibility => State == 0 ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Low and high resolution are both state 2 and differ only by WebsiteIconHiRes, so at most
        /// one of them is visible at a time.
        /// </summary>
        public Visibility LowresIconVisibility => State == 2 && !WebsiteIconHiRes(WebsiteIcon) ? Visibility.Visible : Visibility.Collapsed;

        public Visibility HiresIconVisibility => State == 2 && WebsiteIconHiRes(WebsiteIcon) ? Visibility.Visible : Visibility.Collapsed;

        public Visibility DownloadingVisibility => State == 1 ? Visibility.Visible : Visibility.Collapsed;

        private SiteIcon _websiteIcon = null;

        public SiteIcon WebsiteIcon {
            get => _websiteIcon;
            set => _websiteIcon = value;
        }

        /// <summary>
        /// The 5-unit margin applies only when the website icon carries a colour.
        /// </summary>
        public Thickness IconMargin => (WebsiteIcon == null || WebsiteIcon.Color == null) ? new Thickness( 0 ) : new Thickness( 5 );

        private int _state = 0;
        /// <summary>
        /// The setter notifies even when the value does not change, so assigning the same state
        /// still refreshes every bound visibility.
        /// </summary>
        public int State {
            get => _state;
            set {
                _state = value;

                CheckIcon();
            }
        }

        /// <summary>
        /// Icon-changed events for other sites are ignored; for the current site it queries again
        /// and falls back to the symbol (state 0) if there is still no icon, whatever the
        /// downloading flag says.
        /// </summary>
        private void WebsiteIconChanged ( string website ) {
            if (IconData != null && website == IconData.Website) {
                bool downloading;

                WebsiteIcon = WebsiteIconModel.GetInstance().GetWebsiteIcon( IconData.Website, out downloading );

                State = WebsiteIcon != null ? 2 : 0;
            }
        }

        /// <summary>
        /// For example, null yields the global UseWebsiteIcons setting, while true or false
        /// overrides it.
        /// </summary>
        public static bool ResolveUseWebsiteIcon ( bool? useWebsiteIcon ) {
            return useWebsiteIcon != null ? useWebsiteIcon.Value : Settings.Default.UseWebsiteIcons;
        }

        static bool WebsiteIconHiRes ( SiteIcon icon ) {
            // Width 48 or more counts as high resolution.
            return icon != null && icon.Image.Width >= 48;
        }

        private void CheckIcon () {
            OnPropertyChanged( StringTable.Get( -30526331 ) );
            OnPropertyChanged( StringTable.Get( -30526316 ) );
            OnPropertyChanged( StringTable.Get( -30526234 ) );
            OnPropertyChanged( StringTable.Get( -30526269 ) );
            OnPropertyChanged( StringTable.Get( -30526248 ) );
            OnPropertyChanged( StringTable.Get( -30526411 ) );
            OnPropertyChanged( StringTable.Get( -30526449 ) );
            OnPropertyChanged( StringTable.Get( -30526357 ) );
        }

        /// <summary>
        /// Removes the handler that CalculateState adds only while a download is pending.
        /// </summary>
        private void HandleUnload ( object sender, RoutedEventArgs e ) {
            WebsiteIconModel.GetInstance().RemoveIconChangedHandler( WebsiteIconChanged );
        }

        private void CalculateState () {
            // Cleared first so that a website icon from earlier data cannot stay visible; if
            // IconData is null, State keeps its old value and no notifications are raised.
            WebsiteIcon = null;

            if (IconData != null) {
                if (IconData.CustomIcon != null) {
                    // If the bytes cannot be loaded into an image, the code falls through to the
                    // website icon check instead of returning.
                    CustomIcon = ImageLoader.Load( IconData.CustomIcon, StringTable.Get( -30526342 ) );

                    if (CustomIcon != null) {
                        State = 3;

                        return;
                    }
                }

                if (ResolveUseWebsiteIcon( IconData.UseWebsiteIcon ) && !string.IsNullOrEmpty( IconData.Website )) {
                    bool downloading;

                    WebsiteIcon = WebsiteIconModel.GetInstance().GetWebsiteIcon( IconData.Website, out downloading );

                    if (WebsiteIcon != null) {
                        State = 2;

                        return;
                    }

                    // Only a pending download subscribes; once the model reports this site,
                    // WebsiteIconChanged moves the state to 2 or 0.
                    if (downloading) {
                        WebsiteIconModel.GetInstance().AddIconChangedHandler( WebsiteIconChanged );

                        State = 1;

                        return;
                    }
                }

                // Reached when there is no usable custom icon, website icons are off or no website
                // is set, or no icon exists and none is downloading.
                State = 0;
            }
        }

        private void OnPropertyChanged ( string propertyName ) {
            PropertyChangedEventHandler handler = this.PropertyChanged;

            handler?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
        }
    }
}
