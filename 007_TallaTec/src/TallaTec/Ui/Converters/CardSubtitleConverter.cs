/*
 * Produces the one-line subtitle shown under a card: either its sorted label names or a login-like
 * value. The binding parameter and the CardsSubtitle setting decide which one is shown. Both
 * helpers are public static so the search preview converter can reuse them. Label names come from
 * a data source held in a static field.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Data;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Properties;
using TallaTec.Support;

#pragma warning disable 1591

namespace TallaTec.Ui.Converters
{
    public class CardSubtitleConverter: IValueConverter
    {
        /// <summary>
        /// Resolved once, when the type is initialized, and reused for every conversion.
        /// </summary>
        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();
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

            
            // A "Labels" parameter forces label names whatever the setting says. A CardsSubtitle
            // of 0 also selects them, and any other value selects the login.
            if ((parameter as string) == "Labels" || Settings.Default.CardsSubtitle == 0)
            {
                return GetLabelNames(card);
            }
            else
            {
                return GetLogin(card);
            }
        }
        
        public static string GetLabelNames(XCard card)
        {
            var labelNames = DS.Model.GetLabelNames(card);
            // Sorting keeps the joined text stable: labels Work and Bank give "Bank, Work". An
            // empty list yields an empty string.
            labelNames.Sort();
            var sb = new StringBuilder();
            foreach (var name in labelNames)
            {
                if (sb.Length != 0)
                {
                    sb.Append(", ");
                }
                
                sb.Append(name);
            }

            return sb.ToString();
        }
        
        public static string GetLogin(XCard card)
        {
            if (card.Login != null)
            {
                return card.Login;
            }
            // Without an explicit login, the first field in order that has a value and is an
            // email, login or number wins. Numbers are formatted as card numbers. If no field
            // qualifies, the card's website is returned.
            foreach (var field in card.Fields)
            {
                if (!field.HasValue) 
                {
                    continue;
                }
                
                if (field.IsEmail || field.IsLogin)
                {
                    return field.Value;
                }
                
                if (field.IsNumber)
                {
                    return MiscUtils.FormatCreditCardNumber(field.Value);
                }
            }

            return card.Website;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
