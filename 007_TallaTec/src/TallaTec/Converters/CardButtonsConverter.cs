/*
 * Decides which single status badge a card view shows. The binding passes an XCard as the value
 * and a badge name as the parameter. It gets Visible only when that name is the highest-priority
 * badge that applies. The checks run in the order Expiring, Expired, SamePassword, WeakPassword,
 * then Star, and each is gated by its own setting. Every badge name bound to the same card
 * therefore agrees on one winner.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Properties;

namespace TallaTec.Converters
{
    class CardButtonsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            if (!(value is XCard))
            {
                throw new InvalidOperationException("Source must be XCard");
            }

            if (!(parameter is string))
            {
                throw new InvalidOperationException("Parameter must be String");
            }

            var card = (XCard) value;

            // Example: with ExpiryLabels on and an expiring card, parameter "Expiring" gives
            // Visible and every other name gives Collapsed, "Star" included, because the method
            // returns here.
            if (Settings.Default.ExpiryLabels && card.IsExpiring)
            {
                return (parameter as string) == "Expiring" ? Visibility.Visible : Visibility.Collapsed;
            }

            if (Settings.Default.ExpiryLabels && card.IsExpired)
            {
                return (parameter as string) == "Expired" ? Visibility.Visible : Visibility.Collapsed;
            }

            if (Settings.Default.SamePasswordsLabel && SamePasswordsModel.Instance.HasSamePassword(card))
            {
                return (parameter as string) == "SamePassword" ? Visibility.Visible : Visibility.Collapsed;
            }

            if (Settings.Default.WeakPasswordsLabel && card.HasWeakPasswords)
            {
                return (parameter as string) == "WeakPassword" ? Visibility.Visible : Visibility.Collapsed;
            }

            // Reached only when no enabled label applies; "Star" then shows whether or not the
            // card has a star, since HasStar is not checked.
            return (parameter as string) == "Star" ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// One-way only: returning UnsetValue means no value flows back from the view to the card.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
