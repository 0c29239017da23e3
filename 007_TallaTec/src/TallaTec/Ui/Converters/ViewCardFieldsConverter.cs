/*
 * Wraps a card's fields in holders for display, and each holder keeps its field's position in the
 * card's full field list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TallaTec.Database.Xml;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    public class ViewCardFieldsConverter : IValueConverter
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

            var card = (XCard) value;
            // The copy gives index access. The index passed on is the field's position among all
            // fields, not among the shown ones, so the third field keeps index 2 even when the
            // second is skipped.
            var fields = new List<XField>(card.Fields);
            var holders = new List<ViewCardField.FieldHolder>();
            for (int i = 0; i < fields.Count; i++)
            {
                // Templates show every field, empty ones too; other cards show only fields that
                // have a value.
                if (card.IsTemplate || fields[i].HasValue)
                {
                    holders.Add(ViewCardField.CreateHolder(fields[i], i));
                }
            }

            return holders;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
