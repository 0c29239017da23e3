using System.Text.RegularExpressions;

namespace TallaTec.Support
{
    /// <summary>
    /// Patterns that tell what a field's value is: a web address, an e-mail address, a payment
    /// card's number or its expiry (MM/YY, MM/YYYY).
    /// </summary>
    public static class RegexUtils
    {
        public static readonly Regex URL_REGEX = new Regex(
            @"^(https?://)?(www\.)?([\p{L}\p{N}-]+\.)+[\p{L}]{2,}(:\d{1,5})?([/?#]\S*)?$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static readonly Regex EMAIL_REGEX = new Regex(
            @"^[^@\s]+@([\p{L}\p{N}-]+\.)+[\p{L}]{2,}$", RegexOptions.Compiled);

        public static readonly Regex CC_NUMBER_REGEX = new Regex(@"^\d{4}([ -]?\d{4}){2}[ -]?\d{1,7}$", RegexOptions.Compiled);

        public static readonly Regex CC_EXP_REGEX = new Regex(@"^(0?[1-9]|1[0-2])\s*[/.-]\s*(\d{2}|\d{4})$", RegexOptions.Compiled);

        public static readonly Regex NumberRegex = new Regex(@"^\d+$", RegexOptions.Compiled);
    }
}
