/*
 * Maps internal type keys to localized labels in both directions, using one static dictionary
 * shared by every instance. Convert turns a key into its label and falls back to a fixed default
 * key for unknown input. ConvertBack searches the labels to recover the key, and the Values list
 * exposes the labels for binding.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

namespace App.Ui
{
    public sealed class LabelMapConverter : IValueConverter
    {
        public LabelMapConverter()
        {
            // Takes a copy of the labels when the converter is built; later edits to this list do
            // not touch the dictionary.
            Values = new List<string>(Icons.Values);
        }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (!(value is string))
                throw new InvalidOperationException(StringTable.Get(-30536491));

            var type = value as string;

            // Unknown keys are not an error: they show the default entry's label instead of
            // throwing.
            if (!Icons.ContainsKey(type))
                type = StringTable.Get(-30527422);

            return Icons[type];
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                // Searches the labels one by one. If two keys shared a label, whichever the
                // dictionary yields first would win. Text that matches no label is returned
                // unchanged as the key.
                foreach (var type in Icons.Keys)
                    if (Icons[type] == (string) value)
                        return type;

                return value as string;
            }
            return DependencyProperty.UnsetValue;
        }

        public List<string> Values { get; private set; }

        /// <summary>
        /// Built once when the type is first used, so labels are translated in whatever language is
        /// active at that moment. The collection initializer throws on a duplicate key.
        /// </summary>
        private static readonly Dictionary<string, string> Icons = new Dictionary<string, string>
        {
            {StringTable.Get(-30536780), Localizer.Translate(StringTable.Get(-30536827))},
            {StringTable.Get(-30536803), Localizer.Translate(StringTable.Get(-30536718))},
            {StringTable.Get(-30536758), Localizer.Translate(StringTable.Get(-30536748))},
            {StringTable.Get(-30536919), Localizer.Translate(StringTable.Get(-30536899))},
            {StringTable.Get(-30524071), Localizer.Translate(StringTable.Get(-30536936))},
            {StringTable.Get(-30523737), Localizer.Translate(StringTable.Get(-30536847))},
            {StringTable.Get(-30523676), Localizer.Translate(StringTable.Get(-30536888))},
            {StringTable.Get(-30523775), Localizer.Translate(StringTable.Get(-30536866))},
            {StringTable.Get(-30523758), Localizer.Translate(StringTable.Get(-30536518))},
            {StringTable.Get(-30523661), Localizer.Translate(StringTable.Get(-30536553))},
            {StringTable.Get(-30524153), Localizer.Translate(StringTable.Get(-30536467))},
            {StringTable.Get(-30527422), Localizer.Translate(StringTable.Get(-30536512))}
        };
    }
}
