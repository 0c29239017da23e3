/*
 * Value converters for the WPF views that turn stored codes and cards into display text, flags and
 * visibility. Lookup converters map internal keys to localized strings through static tables built
 * once, falling back to a default key for unknown input. The card converters read XCard data
 * together with the SearchPreview, SearchByLabels and CardsSubtitle settings to choose between a
 * label list, search matches and a login-like value. SearchPreviewTextConverter reuses
 * CardSubtitleConverter's static helpers so both show the same text. Most conversions are one-way
 * and return DependencyProperty.UnsetValue from ConvertBack, which leaves the source untouched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using TallaTec.Models;
using TallaTec.Strings;

namespace TallaTec.Converters
{
    public class AutofillConverter : IValueConverter
    {
        /// <summary>
        /// Keys are the stored autofill codes and values their localized labels; ConvertBack maps a
        /// label back to the first code whose label equals it.
        /// </summary>
        private static readonly Dictionary<string, string> AUTOFILL_VALUES = new Dictionary<string, string>
        {
            {"username", StringModel.GetString("username_autofill")},
            {"current-password", StringModel.GetString("password_autofill")},
            {"url", StringModel.GetString("url_autofill")},
            {"one-time-code", StringModel.GetString("one_time_code_autofill")},
            {"cc-name", StringModel.GetString("cc_name_autofill")},
            {"cc-number", StringModel.GetString("cc_number_autofill")},
            {"cc-exp", StringModel.GetString("cc_exp_autofill")},
            {"cc-exp-month", StringModel.GetString("cc_exp_month_autofill")},
            {"cc-exp-year", StringModel.GetString("cc_exp_year_autofill")},
            {"cc-csc", StringModel.GetString("cc_csc_autofill")},
            {"extra", StringModel.GetString("extra_autofill")},
            {"off", StringModel.GetString("off_autofill")}
        };

        public List<string> Values { get; private set; }

        public AutofillConverter()
        {
            // Labels in dictionary order, for filling a selection list whose chosen label
            // ConvertBack turns back into a code.
            Values = new List<string>(AUTOFILL_VALUES.Values);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                throw new InvalidOperationException("Source must be string");

            string key = (string)value;
            // Any code not in the table, including free text stored through ConvertBack, is shown
            // with the "off" label.
            if (!AUTOFILL_VALUES.ContainsKey(key))
                key = "off"; // Default:

            return AUTOFILL_VALUES[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                foreach (var key in AUTOFILL_VALUES.Keys)
                    if (AUTOFILL_VALUES[key] == (string)value)
                        return key;

                // Text that matches no label is stored unchanged as a custom code.
                return (string)value; // Custom value:
            }
                
            // Non-string input leaves the bound source unchanged.
            return DependencyProperty.UnsetValue;
        }
    }

    public class NullableBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result;

            // Null counts as false, so for example null with the "Invert" parameter yields true;
            // any non-bool type throws.
            if (value == null)
                result = false;
            else if (value is Boolean)
                result = (bool) value;
            else if (value is Boolean?)
                result = ((bool?) value).GetValueOrDefault();
            else
                throw new InvalidOperationException("Value must be bool(?)");

            if (parameter as string == "Invert")
                result = !result;
                
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-bool input becomes false before inversion, so with "Invert" it writes back true.
            bool result = false;

            if (value is Boolean)
                result = (bool) value;
                
            if (parameter as string == "Invert")
                result = !result;                
                
            return result;
        }
    }

    public class VisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Starts true so the values are ANDed: an empty array gives Visible and any false
            // gives Collapsed. "Invert" applies to the combined result, so [true, false] with
            // "Invert" gives Visible.
            bool result = true;

            for (int i = 0; i < values.Length; i++)
            {
                var value = values[i];

                // Null fails both type tests and throws, so every bound value must be a bool.
                if (value is Boolean)
                    result = result && (bool) value;
                else if (value is Boolean?)
                    result = result && ((bool?) value).GetValueOrDefault();
                else
                    throw new InvalidOperationException(string.Format("Value #{0} must be bool", i));
            }

            if (parameter as string == "Invert")
                result = !result;

            return result ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One UnsetValue per target, so no source is written back.
            object[] result = new object[targetTypes.Length];
            for (int i = 0; i < result.Length; i++)
                result[i] = DependencyProperty.UnsetValue;
            return result;
        }
    }

    public class RadioButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is int))
                throw new InvalidOperationException("Source must be int");

            // The parameter holds the button's value as text; for example "2" checks the button
            // when the source is 2, and a missing parameter makes Parse throw.
            int val = short.Parse(parameter as string);
            return ((int)value) == val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the button being checked writes its value; the one being unchecked returns
            // UnsetValue so it cannot overwrite the new selection.
            if (!(bool)value)
                return DependencyProperty.UnsetValue;

            return short.Parse(parameter as string);
        }
    }

    public class FieldTypeConverter : IValueConverter
    {
        private static readonly Dictionary<string, string> TYPE_NAMES = new Dictionary<string, string>
        {
            {"login", StringModel.GetString("login_type")},
            {"password", StringModel.GetString("password_type")},
            {"one_time_password", StringModel.GetString("one_time_password_type")},
            {"expiry", StringModel.GetString("expiry_type")},
            {"pin", StringModel.GetString("pin_type")},
            {"text", StringModel.GetString("text_type")},
            {"number", StringModel.GetString("number_type")},
            {"date", StringModel.GetString("date_type")},
            {"website", StringModel.GetString("website_type")},
            {"phone", StringModel.GetString("phone_type")},
            {"email", StringModel.GetString("email_type")},
            {"secret", StringModel.GetString("secret_type")},
            {"application", StringModel.GetString("application_type")}
        };

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
                throw new InvalidOperationException("Source must be string");

            var key = (string) value;
            // Unknown field types are shown with the text-type label.
            if (!TYPE_NAMES.ContainsKey(key))
                key = "text";

            return TYPE_NAMES[key];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public class SearchPreviewTextConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // value[0] is the card and value[1] the search text; a null card gives null and an
            // empty search gives an empty string.
            if (value.Count() < 2)
                throw new InvalidOperationException("There must be 2 sources");

            if (value[0] == null)
                return null;

            if (!(value[0] is XCard))
                throw new InvalidOperationException("Source 1 must be XCard");

            if (value[1] != null && !(value[1] is string))
                throw new InvalidOperationException("Source 2 must be string");

            string searchText = (string)value[1];
            if (string.IsNullOrEmpty(searchText))
                return "";

            var card = (XCard)value[0];

            // Setting 0 shows the card's matches for the search words, falling back to its labels
            // when nothing matched and label search is on; any other setting shows the login-like
            // subtitle.
            if (Properties.Settings.Default.SearchPreview == 0)
            {
                var searchWords = XCard.GetSearchWords(searchText);
                string searchPreviewText = card.GetSearchPreview(searchWords);
                if (string.IsNullOrEmpty(searchPreviewText) && Properties.Settings.Default.SearchByLabels)
                    searchPreviewText = CardSubtitleConverter.GetLabelNames(card);

                return searchPreviewText;
            }

            return CardSubtitleConverter.GetLogin(card);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { DependencyProperty.UnsetValue, DependencyProperty.UnsetValue };
        }
    }

    public class CardSubtitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (!(value is XCard))
                throw new InvalidOperationException("Source must be XCard");

            var card = (XCard)value;

            // The "Labels" parameter forces the label list regardless of the CardsSubtitle
            // setting.
            if (((parameter as string) == "Labels") || (Properties.Settings.Default.CardsSubtitle == 0))
                return GetLabelNames(card);

            return GetLogin(card);
        }

        /// <summary>
        /// Sorts the label names and joins them with commas, so Work and Bank become "Bank, Work";
        /// a card without labels gives an empty string.
        /// </summary>
        public static string GetLabelNames(XCard card) 
        {
            var labels = Model.Instance.GetLabelNames(card);
            labels.Sort();

            var html = new StringBuilder();
            foreach (var label in labels)
            {
                if (html.Length > 0)
                    html.Append(", ");
                html.Append(label);
            }

            return html.ToString();
        }

        /// <summary>
        /// Takes the first available source: the Login property, then the first field holding a
        /// value that is a number, email or login, then Website, which may itself be null.
        /// </summary>
        public static string GetLogin(XCard card)
        {
            if (card.Login != null)
                return card.Login;

            foreach (var field in card.Fields)
            {
                if (field.HasValue) 
                {
                    string result;

                    if (field.IsNumber)
                        result = field.Value;
                    else if (field.IsEmail)
                        result = field.Value;
                    else if (field.IsLogin)
                        result = field.Value;
                    else
                        continue;

                    return result;
                }
            }

            return card.Website;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public class ViewCardFieldsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (!(value is XCard))
                throw new InvalidOperationException("Source must be XCard");

            var card = (XCard)value;

            // Each holder's index is the field's position in the full list, so skipped empty
            // fields leave gaps; for example, values at 0 and 2 produce holders 0 and 2. Templates
            // keep every field, empty or not.
            var fields = new List<XField>(card.Fields); // Make a copy to avoid crash on sorting on refresh
            var holders = new List<ViewCardField.FieldHolder>();
            for (int i = 0; i < fields.Count; i++)
            {
                if (card.IsTemplate || fields[i].HasValue)
                    holders.Add(ViewCardField.CreateHolder(fields[i], i));
            }

            return holders;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
