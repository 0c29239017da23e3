using System;
using System.Reflection;
using TallaTec.GAnalytics;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Models
{
    /// <summary>
    /// Usage statistics: each tracked event goes to the analytics collector through GATracker, and only while
    /// the user allows it (Settings.UsageStatistics). OnExit keeps the hits not yet sent for the next run.
    /// </summary>
    public static class AnalyticsModel
    {
        private const string TRACKING_ID = "GA_TRACKING_ID";

        private static readonly Lazy<GATracker> TRACKER = new Lazy<GATracker>(() => new GATracker
        {
            TrackingId = TRACKING_ID,
            AppName = MiscUtils.GetAppName(),
            AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3)
        });

        public static void Track(string e)
        {
            Track(e, null, null);
        }

        /// <summary>An event e, with the property n set to v when n is given.</summary>
        public static void Track(string e, string n, string v)
        {
            D.Func(e, n, v);
            if (Settings.Default.UsageStatistics)
            {
                TRACKER.Value.Send(GAHitBuilder.CreateEvent(e, n ?? e, v, 0));
            }
        }

        public static void OnExit()
        {
            D.Func();
            if (TRACKER.IsValueCreated)
            {
                TRACKER.Value.OnExit();
            }
        }
    }
}
