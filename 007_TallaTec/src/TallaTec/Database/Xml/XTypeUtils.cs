namespace TallaTec.Database.Xml
{
    /// <summary>
    /// The field types a card's fields are stored with, and the autofill tokens (HTML autocomplete
    /// names) a field can carry.
    /// </summary>
    public static class XTypeUtils
    {
        public const string TEXT_TYPE = "text";
        public const string LOGIN_TYPE = "login";
        public const string PASSWORD_TYPE = "password";
        public const string ONE_TIME_PASSWORD_TYPE = "one_time_password";
        public const string EXPIRY_TYPE = "expiry";
        public const string PIN_TYPE = "pin";
        public const string NUMBER_TYPE = "number";
        public const string DATE_TYPE = "date";
        public const string WEBSITE_TYPE = "website";
        public const string PHONE_TYPE = "phone";
        public const string EMAIL_TYPE = "email";
        public const string SECRET_TYPE = "secret";
        public const string APPLICATION_TYPE = "application";

        public const string URL_AUTOFILL = XAutofillUtils.URL;
        public const string USERNAME_AUTOFILL = XAutofillUtils.USERNAME;
        public const string CURRENT_PASSWORD_AUTOFILL = XAutofillUtils.CURRENT_PASSWORD;
        public const string ONE_TIME_CODE_AUTOFILL = XAutofillUtils.ONE_TIME_CODE;
    }
}
