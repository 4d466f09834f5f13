// Stand-in for the LanroLia platform framework: the concrete platform (RuntimePlatform), built from the app settings.
using System;
using LanroLia.Common;
using LanroLia.Common.Security;
using LanroLia.Common.Task;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Core
{
    /// <summary>
    /// The platform: settings, services and background tasks.
    /// </summary>
    public class RuntimePlatform : IPlatform
    {
        private readonly ITaskManager _taskManager = new TaskManager();

        public RuntimePlatform(IConfigurationRoot appConfig, IServiceCollection services = null)
        {
            Parameters = new PlatformParameters { AppConfig = appConfig };
            services = services ?? new ServiceCollection();
            services.AddSingleton<IPlatform>(this);
            services.AddSingleton<IConfiguration>(appConfig);
            Services = services.BuildServiceProvider();
        }

        public IServiceProvider Services { get; }

        public PlatformParameters Parameters { get; }

        public ITaskManager GetTaskManager()
        {
            return _taskManager;
        }

        public ISecurityProvider GetSecurityProvider()
        {
            return Services.GetService<ISecurityProvider>();
        }
    }
}
