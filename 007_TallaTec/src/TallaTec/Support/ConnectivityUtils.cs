/*
 * Reports whether any network connection is available, not whether the internet is reachable.
 */
using System.Net.NetworkInformation;

namespace TallaTec.Support
{
    public static class ConnectivityUtils
    {
        public static bool IsConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
