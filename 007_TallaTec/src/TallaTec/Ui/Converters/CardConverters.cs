using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Ui.Models;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    /// <summary>A card's or label's colour (a ColorModel name or 0xAARRGGBB, #RRGGBB) as a brush; gray when it names none.</summary>
    public class CardColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var argb = ColorModel.ToArgb(value as string) ?? 0xff757575;
            var brush = new SolidColorBrush(Color.FromArgb((byte) (argb >> 24), (byte) (argb >> 16), (byte) (argb >> 8), (byte) argb));
            brush.Freeze();
            return brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>What a CardIcon draws for a card.</summary>
    public class CardIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var card = value as XCard;
            return card == null ? new CardIcon.Data() : new CardIcon.Data(card.Symbol, card.Color, card.Website, card.UseWebsiteIcon, card.CustomIcon);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>The letter that stands for a symbol on its icon ("web_site" → "W"), the symbols having no pictures of their own.</summary>
    public class SymbolTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var symbol = value as string;
            return string.IsNullOrEmpty(symbol) || symbol == "default" ? "" : symbol.Substring(0, 1).ToUpperInvariant();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>The label group of a group id (MLabel.Group), for the label list's group headers.</summary>
    public class LabelGroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return MGroupFactory.CreateGroup(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
