using System;
using Microsoft.Win32;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Models
{
    /// <summary>
    /// The offer to move from the desktop edition to the Microsoft Store edition, made on Windows 10 and
    /// later: first a week after it is first possible, then at most once a month until taken.
    /// </summary>
    public static class GoWindows10Model
    {
        private const string STORE_URL = "https://vault-app.example/windows10";

        public static bool CanGo()
        {
            // Windows 10 and later have CurrentMajorVersionNumber; Environment.OSVersion says 6.2 to unmanifested programs.
            return !MiscUtils.IsUwp()
                   && Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null) is int major
                   && major >= 10;
        }

        public static bool ShouldAskToGo()
        {
            var askAfter = Settings.Default.AskAgainAfter2;
            if (askAfter > DateTime.Now)
            {
                return false;
            }

            Settings.Default.AskAgainAfter2 = DateTime.Now.AddDays(askAfter == default ? 7 : 30);
            Settings.Default.Save();
            return askAfter != default;
        }

        public static void Go()
        {
            D.Func();
            Settings.Default.DontShowGoWindows10 = true;
            Settings.Default.Save();
            MiscUtils.OpenUrl(STORE_URL);
        }
    }
}
