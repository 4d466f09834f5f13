using System.Collections.Generic;

namespace LanroLia.PerformanceManagement.Configuration
{
    /// <summary>
    /// Configuration of a performance data collector set and its counters.
    /// </summary>
    public class PerformanceConfiguration
    {
        /// <summary>
        /// Folder on the host where the collector set writes its logs.
        /// </summary>
        public const string HostLogsRoot = @"%systemdrive%\PerfLogs\Admin";

        public class BuildConfigurationContext
        {
            public string HostName { get; set; }
        }

        private string _setName;
        private List<string> _counters;

        /// <summary>
        /// Counters are copied now, so later changes to the source do not reach the built set. A
        /// null sequence throws.
        /// </summary>
        public static PerformanceConfiguration CreateConfiguration(string setName, IEnumerable<string> counters)
        {
            return new PerformanceConfiguration { _setName = setName, _counters = new List<string>(counters) };
        }

        /// <summary>
        /// Builds the collector set for the host of the context: one performance counter collector, named and logging as the set.
        /// </summary>
        public DataCollectorSet Build(BuildConfigurationContext context)
        {
            var set = new DataCollectorSet(_setName) { RootPath = HostLogsRoot };
            // The single collector takes the set name as both its name and its file name, so its
            // key cannot clash inside this fresh set.
            set.AddPerformanceCollector(_setName, _setName).Counters.AddRange(_counters);
            return set;
        }
    }
}
