/*
 * Resource monitor for the host itself, with its counter names taken from configuration.
 * Initialize reads the values under CountersKey into a list and then calls the base Initialize.
 * GetPerformanceCounters returns that list.
 */
using NLog;
using Microsoft.Extensions.Configuration;
using System.Collections.Generic;
using System.Linq;

namespace LanroLia.PerformanceManagement.ResourceMonitor
{
    public class HostResourceMonitor : ResourceMonitor
    {
        /// <summary>
        /// Settings key of the counters monitored on every host.
        /// </summary>
        public const string CountersKey = Logman.SettingsSection + ":HostResourceMonitor:Counters";

        private List<string> _counters = new List<string>();

        protected override ILogger Logger => LogManager.GetCurrentClassLogger(); 

        public HostResourceMonitor() : base("HostResourceMonitor", null)
        {
        }

        public void Initialize(IConfigurationRoot configurationRoot)
        {
            // The list is filled before the base call; until Initialize runs it stays empty.
            _counters = configurationRoot.GetSection(CountersKey).GetChildren().Select(c => c.Value).ToList();
            Initialize(configurationRoot, null, null, null);
        }

        protected override List<string> GetPerformanceCounters()
        {
            return _counters;
        }
    }
}
