/*
 * Builds a credit card autofill entry from an XCard's autofill values, normalising the card number
 * and the expiry into a month and a four-digit year. It also encrypts or decrypts its string
 * fields in place with a shared Aes instance. The constructor reads each value and falls back to a
 * combined expiry value when the month or year is missing. It then passes both through the two
 * validators, which return null for anything unparsable or out of range.
 */
using System.Security.Cryptography;
using System;
using System.Text.RegularExpressions;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Support;


namespace TallaTec.Autofill
{
    // ---------------------------------------------------------
    // Credit card
    // ---------------------------------------------------------

    public class AFCard : AFItem
    {
        public string name;
        public string number;
        public string expMonth;
        public string expYear;
        public string csc;

        public AFCard()
        {
        }

        public AFCard(XCard card, string databaseName) : base(card, databaseName)
        {
            name = card.GetAutofillValue("cc-name");
            var cardNumber = card.GetAutofillValue("cc-number");
            // Removes all whitespace, so "4111 1111 1111 1111" becomes "4111111111111111"; a
            // missing number stays null.
            number = cardNumber != null ? Regex.Replace(cardNumber, @"\s+", "") : null;

            expMonth = card.GetAutofillValue("cc-exp-month");
            expYear = card.GetAutofillValue("cc-exp-year");
            
            // The combined "cc-exp" value is read only when either separate field is missing, and
            // when it yields a result it replaces both fields.
            if (expMonth == null || expYear == null)
            {
                var exp = card.GetAutofillValue("cc-exp");
                if (exp != null)
                {
                    // Splits on slash, dash, backslash or dot, so "07/27" gives month "07" and
                    // year "27"; any other number of parts is handed to ExpiryUtils instead.
                    var parts = exp.Split(new[] {'/', '-', '\\', '.'}, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Length == 2)
                    {
                        expMonth = parts[0];
                        expYear = parts[1];
                    }
                    else
                    {
                        var date = ExpiryUtils.GetExpiryDate(exp);
                        if (date.HasValue)
                        {
                            expMonth = date.Value.Month.ToString();
                            expYear = date.Value.Year.ToString();
                        }
                    }
                }
            }

            // Both validators also run on values read directly, so an unparsable or out-of-range
            // month or year ends up null.
            expMonth = ValidateExpMonth(expMonth);
            expYear = ValidateExpYear(expYear);
            
            csc = card.GetAutofillValue("cc-csc");
        }



        /// <summary>
        /// Runs the base class step first, then replaces each field with its encrypted Base64 form;
        /// null or empty fields stay as they are.
        /// </summary>
        public override void Encrypt(Aes aes)
        {
            base.Encrypt(aes);

            name = AutofillCipher.EncryptString(name, aes);
            number = AutofillCipher.EncryptString(number, aes);
            expMonth = AutofillCipher.EncryptString(expMonth, aes);
            expYear = AutofillCipher.EncryptString(expYear, aes);
            csc = AutofillCipher.EncryptString(csc, aes);
        }


        public override void Decrypt(Aes aes)
        {
            base.Decrypt(aes);

            name = AutofillCipher.DecryptString(name, aes);
            number = AutofillCipher.DecryptString(number, aes);
            expMonth = AutofillCipher.DecryptString(expMonth, aes);
            expYear = AutofillCipher.DecryptString(expYear, aes);
            csc = AutofillCipher.DecryptString(csc, aes);
        }

        private static string ValidateExpMonth(string expMonth)
        {
            if (expMonth != null && int.TryParse(expMonth, out var month))
            {
                if (month >= 1 && month <= 12)
                {
                    // Re-formats the parsed number, so "07" is stored as "7".
                    return month.ToString();
                }
            }

            return null;
        }

        private static string ValidateExpYear(string expYear)
        {
            if (expYear != null && int.TryParse(expYear, out var year))
            {
                // Two-digit years are taken as this century, so "27" becomes 2027; the year must
                // then lie between the current year and twenty years after it, or null is
                // returned.
                if (year >= 00 && year <= 99)
                {
                    year += 2000;
                }

                if (year >= DateTime.Now.Year)
                {
                    if (year <= DateTime.Now.Year + 20)
                    {
                        return year.ToString();
                    }
                }
            }

            return null;
        }
    }
}
