// Stand-in for the LanroLia platform framework: name and address look-ups of this machine.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace LanroLia.Utils
{
    public static class NetHelper
    {
        /// <summary>
        /// True when the name resolves through DNS.
        /// </summary>
        public static bool IsHostInDns(string hostName)
        {
            try { return Dns.GetHostAddresses(hostName).Length > 0; }
            catch (SocketException) { return false; }
        }

        /// <summary>
        /// IPv4 addresses of the network adapters that are up, loopback last.
        /// </summary>
        public static IEnumerable<IPAddress> GetIpsForNetworkAdapters()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .OrderBy(n => n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork);
        }
    }
}
