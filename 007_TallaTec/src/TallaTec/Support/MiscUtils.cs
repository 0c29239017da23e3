using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace TallaTec.Support
{
    public static class MiscUtils
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        private static readonly Lazy<bool> IS_UWP = new Lazy<bool>(() =>
        {
            try
            {
                var length = 0;
                return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (Exception)
            {
                // Not Windows 8 or later, or not Windows at all: never a packaged app.
                return false;
            }
        });

        /// <summary>True when the program runs as a packaged (Microsoft Store) app.</summary>
        public static bool IsUwp() => IS_UWP.Value;

        /// <summary>The demo build is started with /demo; its new database holds sample cards.</summary>
        public static bool IsDemo() => Environment.GetCommandLineArgs().Contains("/demo");

        public static string GetAppName() => "TallaTec";

        public static string GetOSVersion() => Environment.OSVersion.VersionString;

        public static bool IsRtl() => CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft;

        private static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Milliseconds since 1970: of UTC time, or of the local wall-clock time.</summary>
        public static long CurrentTimeMillis(bool utc = true) => ToMillis(utc ? DateTime.UtcNow : DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Utc));

        public static long ToMillis(DateTime time)
        {
            return (long) (time.ToUniversalTime() - EPOCH).TotalMilliseconds;
        }

        public static DateTime FromMillis(long millis)
        {
            return EPOCH.AddMilliseconds(millis).ToLocalTime();
        }

        /// <summary>Adds http:// to an address typed without a scheme: "example.com/a" → "http://example.com/a".</summary>
        public static string NormalizeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return url;
            }

            url = url.Trim();
            return url.Contains("://") ? url : "http://" + url;
        }

        /// <summary>The host of a web address, without www.: "https://www.example.com/a" → "example.com".</summary>
        public static string GetHost(string url)
        {
            if (Uri.TryCreate(NormalizeUrl(url), UriKind.Absolute, out var uri) && !string.IsNullOrEmpty(uri.Host))
            {
                return SanitizeHost(uri.Host);
            }
            return null;
        }

        public static string SanitizeHost(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return host;
            }

            host = host.Trim().TrimEnd('.').ToLowerInvariant();
            return host.StartsWith("www.") ? host.Substring(4) : host;
        }

        private static readonly string[] SECOND_LEVEL_LABELS = {"co", "com", "net", "org", "gov", "edu", "ac", "or", "ne", "go"};

        /// <summary>
        /// The registrable domain of a host or web address: "mail.example.co.uk" → "example.co.uk";
        /// an IP address stays as it is. Null when there is no host.
        /// </summary>
        public static string GetDomain(string hostOrUrl)
        {
            var host = hostOrUrl != null && hostOrUrl.Contains("/") ? GetHost(hostOrUrl) : SanitizeHost(hostOrUrl);
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            if (IPAddress.TryParse(host, out _))
            {
                return host;
            }

            var labels = host.Split('.');
            if (labels.Length <= 2)
            {
                return host;
            }

            var count = labels[labels.Length - 1].Length == 2 && SECOND_LEVEL_LABELS.Contains(labels[labels.Length - 2]) ? 3 : 2;
            return string.Join(".", labels.Skip(labels.Length - count));
        }

        /// <summary>True when the host is its own registrable domain: "example.com" but not "mail.example.com".</summary>
        public static bool IsDomain(string host) => !string.IsNullOrEmpty(host) && GetDomain(host) == host;

        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        public static void ShowInFolder(string fileName)
        {
            try
            {
                Process.Start("explorer.exe", $"/select,\"{fileName}\"");
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        private static readonly string[] SIZE_UNITS = {"B", "KB", "MB", "GB"};

        public static string GetReadableFileSize(long size, int decimals)
        {
            double value = size;
            var unit = 0;
            while (value >= 1024 && unit < SIZE_UNITS.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("F" + decimals) + " " + SIZE_UNITS[unit];
        }

        /// <summary>Groups a card number by four digits: "4111111111111111" → "4111 1111 1111 1111".</summary>
        public static string FormatCreditCardNumber(string number)
        {
            var digits = new string(number.Where(char.IsDigit).ToArray());
            if (digits.Length < 12)
            {
                return number;
            }

            var sb = new StringBuilder();
            for (var i = 0; i < digits.Length; i++)
            {
                if (i > 0 && i % 4 == 0)
                {
                    sb.Append(' ');
                }
                sb.Append(digits[i]);
            }
            return sb.ToString();
        }
    }
}
