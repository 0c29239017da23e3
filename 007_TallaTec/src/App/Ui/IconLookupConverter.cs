/*
 * Looks up icon details for a card type string. It returns either the icon's image source or its
 * name, depending on which table string is passed as the converter parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class IconLookupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Both the value and the parameter must be strings. Anything else, including null,
            // throws rather than returning a default.
            if (!(value is string))
                throw new InvalidOperationException(StringTable.Get(-30536491));
            if (!(parameter is string))
                throw new InvalidOperationException(StringTable.Get(-30536604));

            var iconInfo = CardCatalog.FindIcon(value as string);

            if (parameter as string == StringTable.Get(-30536149) && iconInfo != null)
                return iconInfo.IconSource;
            if (parameter as string == StringTable.Get(-30536140) && iconInfo != null)
                return iconInfo.Name;

            // Reached when no icon is found for the value or the parameter matches neither string,
            // so the bound target receives null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
