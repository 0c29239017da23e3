/*
 * Forwards each analytics event, with or without a name and value pair, unchanged to
 * Models.AnalyticsModel.Track.
 */
namespace TallaTec.Support
{
    public static class A
    {
        public static void Track(string e)
        {
            Models.AnalyticsModel.Track(e);
        }

        public static void Track(string e, string n, string v)
        {
            Models.AnalyticsModel.Track(e, n, v);
        }
    }
}
