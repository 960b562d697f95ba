/*
 * Collects network identity details of the client machine: the MAC address of each adapter that
 * reports one, the first address DNS resolves for the local host name, and the public address
 * fetched over HTTP from the URL in system parameter client_ip_url. Both IP lookups return Unknown
 * instead of failing.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using BririRia.result;
using BririRia.system.model;

namespace BririRia.common
{
    public static class SystemInfo
    {
        public static List<string> GetMacByNetworkInterface()
        {
            var macs = new List<string>();
            var nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            foreach (var nic in nics)
            {
                var mac = nic.GetPhysicalAddress().ToString();
                if (string.IsNullOrWhiteSpace(mac))
                {
                    continue;
                }

                // Output without colons, such as 001122AABBCC, gets a colon after every two
                // characters (00:11:22:AA:BB:CC:), and then the trailing colon is cut off.
                if (mac.IndexOf(":") < 0)
                {
                    var s = Regex.Replace(mac, ".{2}", "$0:");
                    mac = s.Remove(s.Length - 1);
                }

                macs.Add(mac);
            }

            return macs;
        }

        public static string Unknown = "unknown";

        public static string GetClientLocalIPv4Address()
        {
            try
            {
                var host = Dns.Resolve(Dns.GetHostName());
                var ip = host.AddressList[0];
                return ip.ToString();
            }
            catch
            {
                return Unknown;
            }
        }

        public static string GetClientInternetIpAddress()
        {
            var url = SystemParam.Get("client_ip_url");
            // Only a URL starting with http, in any letter case, is requested.
            if (url == null || !url.ToLower().StartsWith("http"))
            {
                return Unknown;
            }

            Result<string> result = ByHttpClient.GetWithoutToken<string>(SystemParam.Get("client_ip_url"), null);
            // Only a response Code of "1" counts as success; anything else gives Unknown.
            if (result.Code == "1")
            {
                return result.Data;
            }

            return Unknown;
        }
    }
}
