/*
 * Guesses which HTML autocomplete token a record field stands for, and decides whether a set of
 * such tokens is enough to autofill. GuessAutofill runs its tests in a fixed priority order and
 * returns the first match, or OFF. The tests use the field type, name matching in NameUtils and
 * regex checks on the value.
 */
using TallaTec.Support;
using System;
using System.Collections.Generic;

namespace TallaTec.Models
{
    public static class AutofillUtils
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
        /// True for a login (current password plus URL) or a full card: name, number, CSC and an
        /// expiry, given either as cc-exp or as both month and year. For example, name, number, CSC
        /// and month without year gives false.
        /// </summary>
        public static bool ShouldUseAutofill(ICollection<string> autofillSet)
        {
            if (autofillSet.Contains(CURRENT_PASSWORD) && autofillSet.Contains(URL))
            {
                return true;
            }

            if (autofillSet.Contains(CC_NAME) &&
                autofillSet.Contains(CC_NUMBER) &&
                    autofillSet.Contains(CC_CSC))
            {
                if (autofillSet.Contains(CC_EXP) ||
                    (autofillSet.Contains(CC_EXP_MONTH) && autofillSet.Contains(CC_EXP_YEAR)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Order decides ties: a "one_time_password" field always wins, URL comes before username,
        /// and card tests are reached only when every login test fails. It never returns the expiry
        /// month or year, the new-password, on or extra tokens.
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
            if (field.Type == "text")
            {
                if (NameUtils.IsCcName(field.Name))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsCcNumber(XField field)
        {
            if (field.Type == "text" || field.Type == "number")
            {
                // The phone-name check comes first and ends the test, so a phone field holding
                // digits is never taken for a card number by the value regex.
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

        private static bool IsCcCsc(XField field)
        {
            // A CSC name matches whatever the type is; a "pin" field also counts unless its name
            // looks like a card PIN.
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

            // The value regex is tried only on plain text fields; URL-typed fields have already
            // matched above.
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

            // A text value shaped like an email is taken as a username when neither type nor name
            // decided it.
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

        private static bool IsOneTimeCode(XField field)
        {
            return field.Type == "one_time_password";
        }
    }
}
