using System.Net.NetworkInformation;

namespace BririRia.common.interval
{
    public static class NetWorkStatus
    {
        /// <summary>
        /// Whether the machine has a network connection at all; a request is sent only then.
        /// </summary>
        public static bool IsConnect => NetworkInterface.GetIsNetworkAvailable();
    }
}
