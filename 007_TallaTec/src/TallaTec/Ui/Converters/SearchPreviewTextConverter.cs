/*
 * Builds the preview text shown for a card in search results from two bound values, the card and
 * the search term. With the SearchPreview setting at 0 it shows the text that matches the search
 * words. If there is none and label search is on, it shows the card's labels instead. Any other
 * setting reuses the login subtitle from CardSubtitleConverter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Properties;
using TallaTec.Support;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    public class SearchPreviewTextConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value.Count() < 2)
            {
                throw new InvalidOperationException("There must be 2 sources");
            }

            // A null card yields null. A null or empty search term yields an empty string, so no
            // preview appears outside a search.
            if (value[0] == null)
            {
                return null;
            }

            if (!(value[0] is XCard))
            {
                throw new InvalidOperationException("Source 1 must be XCard");
            }

            if (value[1] != null && !(value[1] is string))
            {
                throw new InvalidOperationException("Source 2 must be string");
            }

            var searchTerm = (string) value[1];

            if (string.IsNullOrEmpty(searchTerm))
            {
                return "";
            }

            var card = (XCard) value[0];

            if (Settings.Default.SearchPreview == 0)
            {
                var words = XCard.GetSearchWords(searchTerm);
                var preview = card.GetSearchPreview(words);
                // Label names fill in only when no text preview was found and the SearchByLabels
                // setting is on.
                if (string.IsNullOrEmpty(preview) && Settings.Default.SearchByLabels)
                {
                    preview = CardSubtitleConverter.GetLabelNames(card);
                }

                return preview;
            }
            else
            {
                return CardSubtitleConverter.GetLogin(card);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Nothing flows back to either source.
            return new[] {DependencyProperty.UnsetValue, DependencyProperty.UnsetValue};
        }
    }
}
