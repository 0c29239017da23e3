/*
 * Turns a card into a comma-separated, alphabetically sorted list of its label names for a one-way
 * WPF binding. Each label id on the card is resolved through the model of the data source captured
 * when the class is first initialized. Ids that resolve to no label are dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Converters
{
    internal class CardLabelsConverter : IValueConverter
    {
        /// <summary>
        /// Read once in the static initializer, so every conversion uses the source that was
        /// current at that moment.
        /// </summary>
        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null card shows as null rather than raising the exception below.
            if (value == null)
            {
                return null;
            }

            if (!(value is XCard))
            {
                throw new InvalidOperationException("Source must be XCard");
            }

            var card = (XCard) value;

            var list = new List<string>();
            foreach (var labelId in card.LabelIds)
            {
                var label = DS.Model.GetLabel(labelId);
                if (label != null)
                {
                    list.Add(label.Name);
                }
            }
            // Sorting before joining fixes the display order, e.g. labels Work and Bank become
            // "Bank, Work".
            list.Sort();

            var stringBuilder = new StringBuilder();
            foreach (var labelName in list)
            {
                if (stringBuilder.Length != 0)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(labelName);
            }

            return stringBuilder.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
