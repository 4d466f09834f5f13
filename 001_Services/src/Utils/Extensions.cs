/*
 * Extension helpers: one picks the configured port for the request's scheme, the other starts a
 * plugin command and returns its task id.
 */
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
            // Plain HTTP gets API_port and HTTPS gets API_SSL_port, which are 9500 and 9543 with
            // the defaults. LoadSettings must already have set Settings.
            if( !request.IsHttps )
            {
                return SharedDataProvider.Instance.Settings.API_port;
            }

            return SharedDataProvider.Instance.Settings.API_SSL_port;
        }

        public static AsyncResult ExecuteCommandAsync( this PerformanceDataProviderComponent perfComponent, string pluginCommandName, params object[] args )
        {
            var newTask = perfComponent.ExecutePluginCommandAsync( pluginCommandName, args );
            // A null task gives an AsyncResult with a null id instead of an exception.
            return new AsyncResult( newTask?.Id );
        }
    }
}
