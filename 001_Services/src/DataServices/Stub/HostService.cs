/*
 * Host operations backed by the performance data provider plugin. Each call maps the incoming
 * model to its plugin DTO with the component's mapper, then hands it to
 * PerformanceDataProviderComponent as a named plugin command. RegisterHost only starts the command
 * and returns a task handle. QueryResourceMonitor runs the query and returns the HostPerformance
 * the component produces. The class keeps no state beyond the component reference supplied at
 * construction.
 */
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Components;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using LanroLia.Common;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.Data.Model.Mapper;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Utils;
using LanroLia.Platform.Plugin.PerformanceDataProvider.DTO;
using LanroLia.PerformanceManagement.DTO;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices.Stub
{
    internal sealed class HostService : DataServiceBase, IHostService
    {
        private readonly   PerformanceDataProviderComponent _adapter;
        /// <summary>
        /// The mapper is read from the component on every access rather than cached. The
        /// RegisterHostSpec and PerformanceDataQuerySpec maps used below are declared in
        /// AutoMapperProfile.
        /// </summary>
        private IModelsMapper Mapper => _adapter.ModelsMapper;

        public HostService(IPlatform platform,
            PerformanceDataProviderComponent adapterInstance)
        {
            _adapter = adapterInstance;
        }


        //---------------------------------------------------------
        /// <returns>no return data. Standard async call</returns>
        //---------------------------------------------------------
        public AsyncResult RegisterHost( RegisterHostSpec registerHostSpec)
        {
            return _adapter.ExecuteCommandAsync(PdpCommandNames.RegisterHost, new object[]{ Mapper.Map<DtoRegisterHostSettings>( registerHostSpec ) });
        }

        //---------------------------------------------------------
        /// <returns>HostPerformance model</returns>
        //---------------------------------------------------------
        public HostPerformance QueryResourceMonitor( string hostId, string resourceGroup, PerformanceDataQuerySpec perfDataQuerySpec )
        {
            var perfDataQuery = Mapper.Map<DtoPerformanceDataQuery>( perfDataQuerySpec );
            // Arguments go to the plugin by position: host id, then resource group, then the
            // mapped query DTO.
            return _adapter.ExecutePluginCommand<HostPerformance>( PdpCommandNames.QueryHostResourceMonitor,
                                                                   hostId,
                                                                   resourceGroup,
                                                                   perfDataQuery );
        }                  
    }
}
