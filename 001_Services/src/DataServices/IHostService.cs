using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices
{
    /// <summary>
    /// Hosts of the Performance Data Provider plug-in.
    /// </summary>
    public interface IHostService : IDataService
    {
        /// <summary>
        /// Starts the registration of a host; answers its task.
        /// </summary>
        AsyncResult RegisterHost(RegisterHostSpec registerHostSpec);

        /// <summary>
        /// Resource usage of a host's resource group.
        /// </summary>
        HostPerformance QueryResourceMonitor(string hostId, string resourceGroup, PerformanceDataQuerySpec perfDataQuerySpec);
    }
}
