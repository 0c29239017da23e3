/*
 * Builds the hit-specific part of an analytics collect query string for screen views, events and
 * timings, escaping each text value. GATracker appends the shared version, tracking, client and
 * app fields before sending.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace TallaTec.GAnalytics
{
    public static class GAHitBuilder
    {
        public static string CreateScreenView(string name, Dictionary<int, string> customDimensions)
        {
            var builder = new StringBuilder();

            builder.AppendFormat("t=appview&cd={0}", Uri.EscapeDataString(name));

            // Each entry adds a numbered dimension, so {1: "Pro"} appends &cd1=Pro. An empty
            // dictionary adds nothing, and a null one throws.
            foreach (var index in customDimensions.Keys)
            {
                builder.AppendFormat("&cd{0}={1}", index, Uri.EscapeDataString(customDimensions[index]));
            }

            return builder.ToString();
        }

        public static string CreateEvent(string category, string action, string label, long value)
        {
            var builder = new StringBuilder();

            // The numeric value is written unescaped. The label pair is left out when label is
            // null or empty, so CreateEvent("sync", "upload", null, 1) gives
            // t=event&ec=sync&ea=upload&ev=1.
            builder.AppendFormat("t=event&ec={0}&ea={1}&ev={2}", Uri.EscapeDataString(category), Uri.EscapeDataString(action), value);
            if (!String.IsNullOrEmpty(label))            
                builder.AppendFormat("&el={0}", Uri.EscapeDataString(label));

            return builder.ToString();
        }

        public static string CreateTiming(string category, long intervalMillis, string name, string label)
        {
            var builder = new StringBuilder();

            // The interval is written as a plain number, and the label follows the same rule as in
            // CreateEvent.
            builder.AppendFormat("t=timing&utc={0}&utv={1}&utt={2}", Uri.EscapeDataString(category), Uri.EscapeDataString(name), intervalMillis);
            if (!String.IsNullOrEmpty(label))
                builder.AppendFormat("&utl={0}", Uri.EscapeDataString(label));            

            return builder.ToString();
        }
    }
}
