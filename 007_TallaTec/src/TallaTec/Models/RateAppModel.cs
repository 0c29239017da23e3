using System;
using System.Reflection;
using System.Windows;
using TallaTec.Properties;
using TallaTec.Strings;
using TallaTec.Support;
using WPFCustomMessageBox;

namespace TallaTec.Models
{
    /// <summary>
    /// Asks the user to rate the program: from a week after its first start, at most once a month, until the
    /// user rated the running version (Settings.FirstStart, RerateMonth, RatedVersion).
    /// </summary>
    public static class RateAppModel
    {
        private const string REVIEW_URL = "https://vault-app.example/review";

        private static int Version => Assembly.GetExecutingAssembly().GetName().Version.Major;

        private static int Month => DateTime.Now.Year * 12 + DateTime.Now.Month;

        public static bool ShouldAskToRateApp()
        {
            if (Settings.Default.FirstStart == default)
            {
                Settings.Default.FirstStart = DateTime.Now;
                Settings.Default.Save();
            }

            return Settings.Default.RatedVersion < Version
                   && Settings.Default.RerateMonth != Month
                   && DateTime.Now - Settings.Default.FirstStart > TimeSpan.FromDays(7);
        }

        public static void RateApp()
        {
            D.Func();
            Settings.Default.RerateMonth = Month;
            Settings.Default.Save();

            if (CustomMessageBox.Show(Application.Current.MainWindow, StringModel.GetString("like_rate_app_query"), MiscUtils.GetAppName(),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                ReviewApp();
            }
        }

        public static void ReviewApp()
        {
            D.Func();
            Settings.Default.RatedVersion = Version;
            Settings.Default.Save();
            MiscUtils.OpenUrl(REVIEW_URL);
        }
    }
}
