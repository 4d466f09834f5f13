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

        public void Initialize(IConfigurationRoot configurationRoot)
        {
            base.Initialize(configurationRoot);
        }
    }
}
