using LanroLia.PerformanceManagement.DTO;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.HostManagement
{
    /// <summary>
    /// A host whose resource usage the plug-in answers.
    /// </summary>
    public sealed class Host
    {
        private readonly HostResourceMonitor _monitor;

        public Host(string id, HostResourceMonitor monitor)
        {
            Id = id;
            _monitor = monitor;
        }

        public string Id { get; }

        /// <summary>
        /// Usage of the host's resource group as the query asks.
        /// </summary>
        public DtoNodePerformance QueryResourceMonitor(string resourceGroup, DtoPerformanceDataQuery query)
        {
            // The host's own Id is always passed, so a query through this object covers only this
            // host.
            return _monitor.Query(Id, resourceGroup, query);
        }
    }
}
