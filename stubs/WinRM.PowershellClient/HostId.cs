// Stand-in for the WinRM client library: the address of a remote Windows host.
using System.Net;

namespace WinRM.PowershellClient
{
    /// <summary>
    /// A remote host reached over WinRM: its name (or address) and port
    /// </summary>
    public class HostId
    {
        public HostId(string name, int port)
        {
            Name = name;
            Port = port;
            Ip = IPAddress.TryParse(name, out var ip) ? ip : null;
        }

        public string Name { get; }
        public int Port { get; }
        public IPAddress Ip { get; }
    }
}
