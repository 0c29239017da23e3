using System.Collections.Generic;
using System.Linq;

namespace TallaTec.Models
{
    /// <summary>
    /// The card symbols, by group (the group's title is the string "&lt;group&gt;_group"), and the
    /// symbol of a payment card's brand from its number.
    /// </summary>
    public class SymbolModel
    {
        public static SymbolModel Instance { get; } = new SymbolModel();

        private static readonly Dictionary<string, string[]> GROUPS = new Dictionary<string, string[]>
        {
            {"general", new[] {"default", "web_account", "web_site", "key", "lock", "safe", "note", "one_time_password", "email", "at_sign", "blog", "community", "gaming", "shopping", "box"}},
            {"finance", new[] {"credit_card", "visa", "mastercard", "amex", "discover", "jcb", "diners_club", "unionpay", "bank", "money", "piggy_bank", "paypal", "calling_card"}},
            {"personal", new[] {"user", "id", "id_card", "passport", "social_security", "membership", "insurance", "health_insurance", "house", "car", "airplane", "suitcase"}},
            {"devices", new[] {"computer", "laptop", "smartphone", "phone", "windows", "server", "network", "wifi", "cd"}},
        };

        public IEnumerable<string> Groups => GROUPS.Keys;

        private SymbolModel() { }

        public List<string> GetNames(string group)
        {
            return GROUPS.TryGetValue(group, out var names) ? names.ToList() : new List<string>();
        }

        /// <summary>The brand's symbol by the number's first digits (IIN), or null for an unknown brand.</summary>
        public static string GetCreditCardSymbol(string number)
        {
            var digits = new string((number ?? "").Where(char.IsDigit).ToArray());
            if (digits.Length < 4)
            {
                return null;
            }

            var two = int.Parse(digits.Substring(0, 2));
            var four = int.Parse(digits.Substring(0, 4));
            if (digits[0] == '4') return "visa";
            if ((two >= 51 && two <= 55) || (four >= 2221 && four <= 2720)) return "mastercard";
            if (two == 34 || two == 37) return "amex";
            if (four == 6011 || two == 65 || (four >= 6440 && four <= 6499)) return "discover";
            if (four >= 3528 && four <= 3589) return "jcb";
            if (two == 36 || two == 38 || (four >= 3000 && four <= 3059)) return "diners_club";
            if (two == 62) return "unionpay";
            return null;
        }
    }
}
