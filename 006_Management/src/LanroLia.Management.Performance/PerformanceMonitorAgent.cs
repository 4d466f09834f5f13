using NLog;
using Microsoft.Extensions.Configuration;

namespace LanroLia.PerformanceManagement.ResourceMonitor
{
    public class HostResourceMonitor : ResourceMonitor
    {
        protected override ILogger Logger => LogManager.GetCurrentClassLogger(); 

        public HostResourceMonitor() : base("HostResourceMonitor", null)
        {
        }

        protected override System.Collections.Generic.List<string> GetPerformanceCounters() => throw new System.NotImplementedException();

        public void Initialize(IConfigurationRoot configurationRoot)
        {
            Initialize(configurationRoot, null, null, null);
        }
    }
}
