using System;
using System.Threading;
using OtpNet;
using TallaTec.Support;

namespace TallaTec.Models.Totp
{
    /// <summary>
    /// Time-based one-time passwords (RFC 6238) of the cards' one-time password fields. A field holds
    /// either an otpauth://totp/... key URI or the bare Base32 secret. While anything listens, a timer
    /// reports the elapsed part of the current period (Countdown, 0 to 1) and each new period
    /// (CounterChanged), on the UI thread.
    /// </summary>
    public class OneTimePasswordModel
    {
        public class SecretKey
        {
            public byte[] Key { get; set; }
            public int Digits { get; set; } = 6;
            public int Period { get; set; } = 30;
            public OtpHashMode Mode { get; set; } = OtpHashMode.Sha1;
        }

        private const int TICK = 250; // ms

        public static OneTimePasswordModel Instance { get; } = new OneTimePasswordModel();

        private Action<double> _countdown;
        private Action _counterChanged;
        private Timer _timer;
        private long _counter;

        public event Action<double> Countdown
        {
            add { lock (this) { _countdown += value; StartTimer(); } }
            remove { lock (this) { _countdown -= value; } }
        }

        public event Action CounterChanged
        {
            add { lock (this) { _counterChanged += value; StartTimer(); } }
            remove { lock (this) { _counterChanged -= value; } }
        }

        private OneTimePasswordModel() { }

        /// <summary>The key of a field's value, or null when the value holds none.</summary>
        public SecretKey GetSecretKey(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            try
            {
                var key = new SecretKey();
                var secret = value.Trim();
                if (secret.StartsWith("otpauth://", StringComparison.OrdinalIgnoreCase))
                {
                    var uri = new Uri(secret);
                    if (!uri.Host.Equals("totp", StringComparison.OrdinalIgnoreCase))
                    {
                        return null;
                    }

                    secret = null;
                    foreach (var pair in uri.Query.TrimStart('?').Split('&'))
                    {
                        var parts = pair.Split(new[] {'='}, 2);
                        var name = parts[0].ToLowerInvariant();
                        var arg = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
                        if (name == "secret") secret = arg;
                        else if (name == "digits") key.Digits = int.Parse(arg);
                        else if (name == "period") key.Period = int.Parse(arg);
                        else if (name == "algorithm") key.Mode = arg.ToUpperInvariant() == "SHA256" ? OtpHashMode.Sha256 : arg.ToUpperInvariant() == "SHA512" ? OtpHashMode.Sha512 : OtpHashMode.Sha1;
                    }
                }

                key.Key = Base32Encoding.ToBytes(secret.Replace(" ", "").Replace("-", "").TrimEnd('=').ToUpperInvariant());
                return key.Key.Length > 0 && key.Digits > 0 && key.Period > 0 ? key : null;
            }
            catch (Exception e)
            {
                D.Error(e);
                return null;
            }
        }

        public string GetPasscode(SecretKey key) => GetPasscode(key, DateTime.UtcNow);

        public string GetPasscode(SecretKey key, DateTime utcTime)
        {
            return key == null ? null : new OtpNet.Totp(key.Key, key.Period, key.Mode, key.Digits).ComputeTotp(utcTime);
        }

        private void StartTimer()
        {
            if (_timer == null)
            {
                _timer = new Timer(OnTick, null, 0, TICK);
            }
        }

        /// <summary>Periods are the standard 30 s ones, the same for every key that keeps the default.</summary>
        private void OnTick(object state)
        {
            var millis = MiscUtils.CurrentTimeMillis(true);
            var counter = millis / 30000;
            NotifyUtils.Async(_countdown, (millis % 30000) / 30000.0);
            if (Interlocked.Exchange(ref _counter, counter) != counter)
            {
                NotifyUtils.Async(_counterChanged);
            }
        }
    }
}
