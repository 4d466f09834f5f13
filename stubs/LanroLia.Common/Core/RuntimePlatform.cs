// Stand-in for the LanroLia platform framework: the concrete platform (RuntimePlatform), built from the app settings.
using System;
using System.Collections.Generic;
using System.Linq;
using LanroLia.Common;
using LanroLia.Common.Command;
using LanroLia.Common.ComponentModel;
using LanroLia.Common.ComponentModel.Plugin;
using LanroLia.Common.DTO;
using LanroLia.Common.Security;
using LanroLia.Common.Services;
using LanroLia.Common.Task;
using LanroLia.Core.Command.Executors;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Core
{
    /// <summary>
    /// The platform: settings, services, components in bind order, plug-in commands and background tasks.
    /// </summary>
    public class RuntimePlatform : IPlatform
    {
        private readonly ITaskManager _taskManager = new TaskManager();
        private readonly List<PlatformComponent> _components = new List<PlatformComponent>();

        public RuntimePlatform(IConfigurationRoot appConfig, IServiceCollection services = null)
        {
            Parameters = new PlatformParameters { AppConfig = appConfig };
            services = services ?? new ServiceCollection();
            services.AddSingleton<IPlatform>(this);
            services.AddSingleton<IConfiguration>(appConfig);
            PlatformServices.Register(services);
            Services = services.BuildServiceProvider();
            ServiceCommandExecutor.Platform = this;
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

        /// <summary>
        /// Runs a plug-in command on the plug-in that has a handler for it.
        /// </summary>
        public DtoOperationResult ExecuteCommand(string commandName, object[] args, ICommandExecutionContext context = null)
        {
            var plugin = _components.OfType<PlatformPlugin>().FirstOrDefault(p => p.HasCommandHandler(commandName));
            return plugin == null
                ? DtoOperationResult.Failed(new NotSupportedException($"No plug-in handles the command '{commandName}'."))
                : plugin.ExecuteCommand(commandName, args, context);
        }

        /// <summary>
        /// Creates and initializes the components in order; on a failure disposes those started and throws.
        /// </summary>
        public void Start(IEnumerable<Type> componentTypes)
        {
            try
            {
                foreach (var type in componentTypes)
                {
                    var component = (PlatformComponent)Activator.CreateInstance(type);
                    _components.Add(component);
                    if (!component.Initialize(this))
                    {
                        throw new InvalidOperationException($"Component '{component.Info?.Name ?? type.Name}' failed to initialize.");
                    }
                }
            }
            catch
            {
                Stop();
                throw;
            }
        }

        /// <summary>
        /// Disposes the components in reverse order.
        /// </summary>
        public void Stop()
        {
            for (var i = _components.Count - 1; i >= 0; i--)
            {
                _components[i].Dispose();
            }

            _components.Clear();
        }
    }
}
