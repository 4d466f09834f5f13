// Stand-in for the LanroLia platform framework: the REST host's access to the platform (plug-in commands, tasks, mapper).
using LanroLia.Common.Data.Model.Mapper;
using LanroLia.Common.DTO;
using LanroLia.Common.Task;

namespace LanroLia.Common.InterfaceProvider.Rest.Components
{
    /// <summary>
    /// Component of the web host that reaches the platform.
    /// </summary>
    public class PlatformComponentAdapter
    {
        public PlatformComponentAdapter(IPlatform platform, IModelsMapper modelsMapper)
        {
            Platform = platform;
            ModelsMapper = modelsMapper;
        }

        public IPlatform Platform { get; }

        public IModelsMapper ModelsMapper { get; }

        /// <summary>
        /// Runs a plug-in command and answers its result.
        /// </summary>
        public DtoOperationResult ExecutePluginCommand(string commandName, params object[] args)
        {
            return Platform.ExecuteCommand(commandName, args);
        }

        /// <summary>
        /// Starts a plug-in command as a background task.
        /// </summary>
        public PlatformTask ExecutePluginCommandAsync(string commandName, params object[] args)
        {
            return Platform.GetTaskManager().Run(commandName, context => Platform.ExecuteCommand(commandName, args, context));
        }
    }
}
