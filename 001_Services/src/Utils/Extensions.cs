using Microsoft.AspNetCore.Http;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Common;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Components;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;


namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Utils
{
    public static class Extensions
    {
        public static int GetApiPort( this HttpRequest request )
        {
            if( !request.IsHttps )
            {
                return SharedDataProvider.Instance.Settings.API_port;
            }

            return SharedDataProvider.Instance.Settings.API_SSL_port;
        }

        public static AsyncResult ExecuteCommandAsync( this PerformanceDataProviderComponent perfComponent, string PluginCommandName, params object[] ts )
        {
            var newTask = perfComponent.ExecutePluginCommandAsync( PluginCommandName, ts );
            return new AsyncResult( newTask?.Id );
        }
    }
}
