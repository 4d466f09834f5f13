/*
 * Shared instance that carries the platform and REST settings from InterfaceProvider.LoadSettings
 * to WebServiceConfigurator, which cannot receive them through its constructor.
 */
using LanroLia.Common;
using LanroLia.Common.InterfaceProvider.Rest.Configuration;
using LanroLia.Utils;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Common
{
    internal class SharedDataProvider : Singleton<SharedDataProvider>
    {
        public IPlatform Platform { get; set; }
        public InterfaceProviderRestSettings Settings { get; set; }
    }
}
