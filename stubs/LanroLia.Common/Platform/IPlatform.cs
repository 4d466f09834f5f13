// Stand-in for the LanroLia platform framework: the platform as components and services see it.
using System;
using LanroLia.Common.Command;
using LanroLia.Common.DTO;
using LanroLia.Common.Security;
using LanroLia.Common.Task;
using Microsoft.Extensions.Configuration;

namespace LanroLia.Common
{
    /// <summary>
    /// The running platform.
    /// </summary>
    public interface IPlatform
    {
        /// <summary>
        /// Services registered by the platform and its configuration.
        /// </summary>
        IServiceProvider Services { get; }

        /// <summary>
        /// Start parameters of the platform.
        /// </summary>
        PlatformParameters Parameters { get; }

        /// <summary>
        /// Manager of the background tasks.
        /// </summary>
        ITaskManager GetTaskManager();

        /// <summary>
        /// Security provider of the platform.
        /// </summary>
        ISecurityProvider GetSecurityProvider();

        /// <summary>
        /// Runs a plug-in command on the plug-in that has a handler for it.
        /// </summary>
        DtoOperationResult ExecuteCommand(string commandName, object[] args, ICommandExecutionContext context = null);
    }

    /// <summary>
    /// Start parameters of the platform.
    /// </summary>
    public class PlatformParameters
    {
        /// <summary>
        /// Application settings (appsettings.json beside the program).
        /// </summary>
        public IConfigurationRoot AppConfig { get; set; }
    }
}
