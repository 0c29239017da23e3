/*
 * The country Windows is set to (Settings > Region), which may differ from the culture's region.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace TallaTec.Support
{
    public static class RegionUtils
    {
        public enum SYSGEOTYPE
        {
            GEO_ISO3 = 5
        }

        private const int GEOCLASS_NATION = 16;

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoClass);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetGeoInfo(int location, SYSGEOTYPE geoType, StringBuilder geoData, int geoDataCount, int langId);

        /// <summary>The machine's location as the given type asks (e.g. "UKR" for GEO_ISO3), or null.</summary>
        public static string GetMachineCurrentLocation(SYSGEOTYPE geoType)
        {
            var buffer = new StringBuilder(100);
            return GetGeoInfo(GetUserGeoID(GEOCLASS_NATION), geoType, buffer, buffer.Capacity, 0) > 0 ? buffer.ToString() : null;
        }
    }
}
