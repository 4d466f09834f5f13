/*
 * Keeps the plug-in's hosts in one shared registry keyed by id, case ignored; Initialize empties
 * it, AddHost fills it and GetHost answers a host or throws.
 */
using System;
using System.Collections.Concurrent;
using LanroLia.Common;
using LanroLia.Utils;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.HostManagement
{
    /// <summary>
    /// The plug-in's hosts by id.
    /// </summary>
    public sealed class HostManager : Singleton<HostManager>
    {
        private readonly ConcurrentDictionary<string, Host> _hosts = new ConcurrentDictionary<string, Host>(StringComparer.OrdinalIgnoreCase);

        private HostManager()
        {
        }

        /// <summary>
        /// Starts anew for the platform: no host known.
        /// </summary>
        public void Initialize(IPlatform platform)
        {
            _hosts.Clear();
        }

        public void AddHost(Host host)
        {
            // An id already present, in any letter case, replaces the earlier host.
            _hosts[host.Id] = host;
        }

        public Host GetHost(string hostId)
        {
            // Null is checked first so it gets the same not-found error.
            if (hostId == null || !_hosts.TryGetValue(hostId, out var host))
                throw new ArgumentException($"Host [Id:'{hostId}'] not found.");

            return host;
        }
    }
}
