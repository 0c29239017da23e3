/*
 * Picks one of four ways to draw a card's icon and exposes each as a bindable Visibility. Setting
 * IconData runs OnIconDataChanged, which tries these in order: a custom picture that decodes, then
 * the website icon if the card or the global setting allows it, then a download placeholder, and
 * finally the symbol. Every State assignment raises change notifications for all derived
 * properties, so bindings refresh together. While a download is pending, the control listens to
 * the icon model's IconDownloaded event, re-reads the icon when its site finishes, and detaches on
 * unload.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TallaTec.Models;
using TallaTec.Properties;

namespace TallaTec
{
    /// <summary>
    /// Interaction logic for CardIcon.xaml
    /// </summary>
    public partial class CardIcon : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Values held by State; the Visibility properties below compare against them to decide
        /// which view is shown.
        /// </summary>
        public const int SYMBOL_STATE = 0;
        public const int DOWNLOADING_STATE = 1;
        public const int WEBSITE_ICON_STATE = 2;
        public const int CUSTOM_ICON_STATE = 3;

        /// <summary>
        /// Names raised through PropertyChanged; each must match its property's name exactly or the
        /// bound view will not refresh.
        /// </summary>
        public const string CUSTOM_ICON_VISIBILITY_PROPERTY = "CustomIconVisibility";
        public const string CUSTOM_ICON_PROPERTY = "CustomIcon";
        public const string SYMBOL_VISIBILITY_PROPERTY = "SymbolVisibility";
        public const string LOWRES_ICON_VISIBILITY_PROPERTY = "LowresIconVisibility";
        public const string HIRES_ICON_VISIBILITY_PROPERTY = "HiresIconVisibility";
        public const string DOWNLOADING_VISIBILITY_PROPERTY = "DownloadingVisibility";
        public const string WEBSITE_ICON_PROPERTY = "WebsiteIcon";
        public const string ICON_MARGIN_PROPERTY = "IconMargin";

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Changing the value calls OnIconDataPropertyChanged, which re-runs the whole state choice
        /// for this control.
        /// </summary>
        public static readonly DependencyProperty IconDataProperty =
            DependencyProperty.Register("IconData", typeof(Data), typeof(CardIcon),
                new UIPropertyMetadata(new Data(), OnIconDataPropertyChanged));

        public Data IconData
        {
            get => (Data)GetValue(IconDataProperty);
            set => SetValue(IconDataProperty, value);
        }

        static void OnIconDataPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = d as CardIcon;
            icon?.OnIconDataChanged();
        }

        public Visibility CustomIconVisibility =>
            State == CUSTOM_ICON_STATE ? Visibility.Visible : Visibility.Collapsed;

        public BitmapSource CustomIcon { get; set; }

        public Visibility SymbolVisibility =>
            State == SYMBOL_STATE ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// In WEBSITE_ICON_STATE, an icon narrower than 48 shows in the low-res view and one 48 or
        /// wider shows in the high-res view; for example, a 32-wide icon goes low-res.
        /// </summary>
        public Visibility LowresIconVisibility =>
            State == WEBSITE_ICON_STATE && !IsHiresIcon(WebsiteIcon) ? Visibility.Visible : Visibility.Collapsed;

        public Visibility HiresIconVisibility =>
            State == WEBSITE_ICON_STATE && IsHiresIcon(WebsiteIcon) ? Visibility.Visible : Visibility.Collapsed;

        public Visibility DownloadingVisibility =>
            State == DOWNLOADING_STATE ? Visibility.Visible : Visibility.Collapsed;

        public WebsiteIcon WebsiteIcon { get; set; }

        /// <summary>
        /// Adds a 5-unit margin only when the website icon carries a colour; no icon or no colour
        /// gives zero margin.
        /// </summary>
        public Thickness IconMargin => WebsiteIcon == null || WebsiteIcon.Color == null
            ? new Thickness(0.0f)
            : new Thickness(5.0f);

        public class Data
        {
            public string Symbol { get; set; }
            public string Color { get; set; }
            public string Website { get; set; }
            public bool? UseWebsiteIcon { get; set; }
            public byte[] CustomIcon { get; set; }

            public Data()
            {
                this.Symbol = "default";
                this.Color = "0xff999999";
                this.Website = null;
                this.UseWebsiteIcon = false;
                this.CustomIcon = null;
            }

            public Data(string symbol, string color, string website, bool? useWebsiteIcon, byte[] customIcon)
            {
                this.Symbol = symbol;
                this.Color = color;
                this.Website = website;
                this.UseWebsiteIcon = useWebsiteIcon;
                this.CustomIcon = customIcon;
            }

            /// <summary>
            /// Equal when every field matches. CustomIcon arrays are compared element by element,
            /// so two separate arrays with the same bytes count as equal, and so do two nulls.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (obj is Data data)
                {
                    return Color == data.Color &&
                           Symbol == data.Symbol &&
                           Website == data.Website &&
                           UseWebsiteIcon == data.UseWebsiteIcon &&
                           StructuralComparisons.StructuralEqualityComparer.Equals(CustomIcon, data.CustomIcon);
                }

                // An obj that is not a Data, including null, ends up unequal here.
                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        public int State
        {
            get => _state;
            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                _state = value;
                NotifyPropertiesChanged();
            }
        }

        public CardIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Ignores completions for other sites, including one IconData has since moved away from.
        /// If the icon is still unavailable after the download, it falls back to the symbol.
        /// </summary>
        private void OnWebsiteIconDownloaded(string website)
        {
            if (IconData != null && website == IconData.Website)
            {
                WebsiteIconModel.Instance.IconDownloaded -= OnWebsiteIconDownloaded;
                var alreadyDownloading = false;
                WebsiteIcon = WebsiteIconModel.Instance.GetIcon(IconData.Website, out alreadyDownloading);
                State = WebsiteIcon != null ? WEBSITE_ICON_STATE : SYMBOL_STATE;
            }
        }

        /// <summary>
        /// A per-card choice wins; null defers to the user-wide setting. For example, null with
        /// UseWebsiteIcons true returns true.
        /// </summary>
        public static bool ShouldUseWebsiteIcon(bool? useWebsiteIcon)
        {
            if (useWebsiteIcon != null)
                return (bool)useWebsiteIcon;

            return Settings.Default.UseWebsiteIcons;
        }

        /// <summary>
        /// A null icon counts as low resolution.
        /// </summary>
        private static bool IsHiresIcon(WebsiteIcon icon)
        {
            return icon != null && icon.Image.Width >= 48;
        }

        private void NotifyPropertiesChanged()
        {
            NotifyPropertyChanged(CUSTOM_ICON_PROPERTY);
            NotifyPropertyChanged(WEBSITE_ICON_PROPERTY);
            NotifyPropertyChanged(CUSTOM_ICON_VISIBILITY_PROPERTY);
            NotifyPropertyChanged(SYMBOL_VISIBILITY_PROPERTY);
            NotifyPropertyChanged(LOWRES_ICON_VISIBILITY_PROPERTY);
            NotifyPropertyChanged(HIRES_ICON_VISIBILITY_PROPERTY);
            NotifyPropertyChanged(DOWNLOADING_VISIBILITY_PROPERTY);
            NotifyPropertyChanged(ICON_MARGIN_PROPERTY);
        }

        /// <summary>
        /// Detaches the handler that OnIconDataChanged may have attached, so the singleton model no
        /// longer calls into or references this control.
        /// </summary>
        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            WebsiteIconModel.Instance.IconDownloaded -= OnWebsiteIconDownloaded;
        }

        private void OnIconDataChanged()
        {
            // Clears the previous site's icon first, so a stale one is not shown or reported when
            // the new data ends in the custom or symbol state.
            WebsiteIcon = null;
            if (IconData != null)
            {
                if (IconData.CustomIcon != null)
                {
                    // Bytes that fail to decode give null and fall through to the website and
                    // symbol checks.
                    CustomIcon = WebsiteIconUtils.DecodeIcon(IconData.CustomIcon, ".png");
                    if (CustomIcon != null)
                    {
                        State = CUSTOM_ICON_STATE;
                        return;
                    }
                }

                if (CardIcon.ShouldUseWebsiteIcon(IconData.UseWebsiteIcon) && !string.IsNullOrEmpty(IconData.Website))
                {
                    var alreadyDownloading = false;
                    WebsiteIcon = WebsiteIconModel.Instance.GetIcon(IconData.Website, out alreadyDownloading);

                    if (WebsiteIcon != null)
                    {
                        State = WEBSITE_ICON_STATE;
                        return;
                    }
                    else if (alreadyDownloading)
                    {
                        WebsiteIconModel.Instance.IconDownloaded -= OnWebsiteIconDownloaded;
                        WebsiteIconModel.Instance.IconDownloaded += OnWebsiteIconDownloaded;
                        State = DOWNLOADING_STATE;
                        return;
                    }
                }

                // Also reached when the website is empty, website icons are off, or the icon is
                // neither available nor downloading. A null IconData skips this and leaves State
                // as it was.
                State = SYMBOL_STATE;
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts at 0, which is SYMBOL_STATE, until IconData is first processed.
        /// </summary>
        private int _state;
    }
}
