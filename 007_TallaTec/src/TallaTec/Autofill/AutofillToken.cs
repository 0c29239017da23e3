/*
 * The session token the extension gets when it is unlocked. It lasts as long as the AskPassword
 * setting says: that many minutes, for good when "once" (-1), or for one request when "always" (-2).
 */
using System;
using System.Security.Cryptography;
using TallaTec.Support;

namespace TallaTec.Autofill
{
    public class AutofillToken
    {
        private const int TOKEN_SIZE = 16;
        private const int NEVER_EXPIRES = -1;
        private const int ONE_TIME = -2;

        public string Value { get; }

        private readonly DateTime _time;
        private int _askPassword;

        public AutofillToken(int askPassword)
        {
            D.Func(askPassword);

            var buffer = new byte[TOKEN_SIZE];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(buffer);
            }

            Value = Convert.ToBase64String(buffer);
            _time = DateTime.Now;
            _askPassword = askPassword;
        }

        public bool IsExpired()
        {
            switch (_askPassword)
            {
                case NEVER_EXPIRES:
                    return false;
                case ONE_TIME:
                    _askPassword = 0;
                    return false;
                default:
                    return DateTime.Now > _time.AddMinutes(_askPassword);
            }
        }
    }
}
