using System.Linq;

namespace TallaTec.Support
{
    /// <summary>
    /// Tells from a field's name what it holds, by the words such names use in English and German.
    /// </summary>
    public static class NameUtils
    {
        private static readonly string[] USERNAME_WORDS = {"login", "user", "e-mail", "email", "account", "benutzer", "anmeldename", "konto"};
        private static readonly string[] PASSWORD_WORDS = {"password", "passwort", "kennwort", "pwd", "passcode"};
        private static readonly string[] URL_WORDS = {"url", "website", "web site", "webseite", "site", "link", "homepage", "address"};
        private static readonly string[] PHONE_WORDS = {"phone", "mobile", "tel", "handy", "fax"};
        private static readonly string[] CC_NAME_WORDS = {"holder", "name on card", "card name", "karteninhaber", "inhaber", "owner"};
        private static readonly string[] CC_NUMBER_WORDS = {"card number", "card no", "number", "kartennummer", "nummer"};
        private static readonly string[] EXPIRY_WORDS = {"expir", "exp.", "valid", "gültig", "ablauf"};
        private static readonly string[] CC_CSC_WORDS = {"cvv", "cvc", "csc", "cid", "security code", "prüfnummer", "sicherheitscode"};
        private static readonly string[] CC_PIN_WORDS = {"pin"};

        public static bool IsUsername(string name) => Contains(name, USERNAME_WORDS);
        public static bool IsPassword(string name) => Contains(name, PASSWORD_WORDS);
        public static bool IsUrl(string name) => Contains(name, URL_WORDS);
        public static bool IsPhoneNumber(string name) => Contains(name, PHONE_WORDS);
        public static bool IsCcName(string name) => Contains(name, CC_NAME_WORDS);
        public static bool IsCcNumber(string name) => Contains(name, CC_NUMBER_WORDS);
        public static bool IsCcExp(string name) => IsExpiry(name);
        public static bool IsExpiry(string name) => Contains(name, EXPIRY_WORDS);
        public static bool IsCcCsc(string name) => Contains(name, CC_CSC_WORDS);
        public static bool IsCcPin(string name) => Contains(name, CC_PIN_WORDS);

        private static bool Contains(string name, string[] words)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            var lower = name.ToLowerInvariant();
            return words.Any(word => lower.Contains(word));
        }
    }
}
