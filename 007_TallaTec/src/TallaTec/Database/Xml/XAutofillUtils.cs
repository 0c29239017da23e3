/*
 * Guesses which HTML autocomplete token a card field fills, and decides whether a set of tokens is
 * complete enough to autofill. GuessAutofill runs the checks in a fixed order and returns the
 * first token that fits, or off. Each check looks at the field type, then the field name through
 * NameUtils, and for some types the value through RegexUtils.
 */
using System.Collections.Generic;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public static class XAutofillUtils
    {
        public const string CC_NUMBER = "cc-number";
        public const string CC_NAME = "cc-name";
        public const string CC_EXP = "cc-exp";
        public const string CC_EXP_MONTH = "cc-exp-month";
        public const string CC_EXP_YEAR = "cc-exp-year";
        public const string CC_CSC = "cc-csc";
        public const string USERNAME = "username";
        public const string CURRENT_PASSWORD = "current-password";
        public const string NEW_PASSWORD = "new-password";
        public const string ONE_TIME_CODE = "one-time-code";
        public const string URL = "url";

        public const string OFF = "off";
        public const string ON = "on";
        public const string EXTRA = "extra";

        /// <summary>
        /// True for a password with a URL, a one-time code with a URL, or a card name, number and
        /// CSC plus either a full expiry or both month and year. Example: {username,
        /// current-password} is false because url is missing.
        /// </summary>
        public static bool ShouldUseAutofill(ICollection<string> autofillSet)
        {
            if (autofillSet.Contains(CURRENT_PASSWORD) && autofillSet.Contains(URL))
            {
                return true;
            }

            if (autofillSet.Contains(ONE_TIME_CODE) && autofillSet.Contains(URL))
            {
                return true;
            }

            if (autofillSet.Contains(CC_NAME) && autofillSet.Contains(CC_NUMBER) && autofillSet.Contains(CC_CSC))
            {
                if (autofillSet.Contains(CC_EXP) || (autofillSet.Contains(CC_EXP_MONTH) && autofillSet.Contains(CC_EXP_YEAR)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Order decides ties. A login or email field is a username before the password check runs.
        /// A text value that looks like a URL wins over an email match. A pin field reaches the CSC
        /// check only if every earlier check fails.
        /// </summary>
        public static string GuessAutofill(XField field)
        {
            if (IsOneTimeCode(field))
            {
                return ONE_TIME_CODE;
            }
            
            if (IsUrl(field))
            {
                return URL;
            }

            if (IsUsername(field))
            {
                return USERNAME;
            }

            if (IsPassword(field))
            {
                return CURRENT_PASSWORD;
            }

            if (IsCcNumber(field))
            {
                return CC_NUMBER;
            }

            if (IsCcName(field))
            {
                return CC_NAME;
            }

            if (IsCcExp(field))
            {
                return CC_EXP;
            }

            if (IsCcCsc(field))
            {
                return CC_CSC;
            }

            return OFF;
        }

        private static bool IsCcName(XField field)
        {
            if (field.Type == "text" && NameUtils.IsCcName(field.Name))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The phone-name check comes first, so a number field named like a phone is never taken
        /// for a card number by its value.
        /// </summary>
        private static bool IsCcNumber(XField field)
        {
            if (field.Type == "text" || field.Type == "number")
            {
                if (NameUtils.IsPhoneNumber(field.Name))
                {
                    return false;
                }

                if (NameUtils.IsCcNumber(field.Name))
                {
                    return true;
                }

                if (field.HasValue && RegexUtils.CC_NUMBER_REGEX.IsMatch(field.Value))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsCcExp(XField field)
        {
            if (field.Type == "text" || field.Type == "expiry" || field.Type == "date")
            {
                if (NameUtils.IsCcExp(field.Name))
                {
                    return true;
                }

                if (field.HasValue && RegexUtils.CC_EXP_REGEX.IsMatch(field.Value))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Any field whose name looks like a CSC matches, whatever its type, as does any pin field
        /// not named like a card PIN.
        /// </summary>
        private static bool IsCcCsc(XField field)
        {
            if (NameUtils.IsCcCsc(field.Name))
            {
                return true;
            }

            if (field.Type == "pin" && !NameUtils.IsCcPin(field.Name))
            {
                return true;
            }

            return false;
        }

        private static bool IsUrl(XField field)
        {
            if (field.Type == "website" || field.Type == "application")
            {
                return true;
            }

            if (NameUtils.IsUrl(field.Name))
            {
                return true;
            }

            // Values are matched against the URL pattern only for plain text fields.
            if (field.Type == "text" && field.HasValue && RegexUtils.URL_REGEX.IsMatch(field.Value))
            {
                return true;
            }

            return false;
        }

        private static bool IsUsername(XField field)
        {
            if (field.Type == "login" || field.Type == "email")
            {
                return true;
            }

            if (NameUtils.IsUsername(field.Name))
            {
                return true;
            }

            if (field.Type == "text" && field.HasValue && RegexUtils.EMAIL_REGEX.IsMatch(field.Value))
            {
                return true;
            }

            return false;
        }

        private static bool IsPassword(XField field)
        {
            if (field.Type == "password")
            {
                return true;
            }

            if (NameUtils.IsPassword(field.Name))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Decided by type alone; names and values are not checked.
        /// </summary>
        private static bool IsOneTimeCode(XField field)
        {
            return field.Type == "one_time_password";
        }
    }
}
