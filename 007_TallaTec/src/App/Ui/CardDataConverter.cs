/*
 * One-way binding converter that turns a Card into a WebsiteIconView.Data built from its Symbol,
 * Color and three other card values; a null input yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class CardDataConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // A non-null value of any other type throws instead of falling back to a default.
            if (!(value is Card))
            {
                throw new InvalidOperationException(StringTable.ano(-30536655));
            }

            Card card = (Card)value;
            return new WebsiteIconView.Data(card.Symbol, card.Color, card.emy(), card.emv(), card.bgu());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning UnsetValue means the binding engine never writes a value back to the
            // source.
            return DependencyProperty.UnsetValue;
        }
    }
}
