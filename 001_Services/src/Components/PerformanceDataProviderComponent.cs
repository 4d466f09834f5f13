using System;
using LanroLia.Common;
using LanroLia.Common.Data.Model.Mapper;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.InterfaceProvider.Rest.Components;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Components
{
    /// <summary>
    /// Reaches the Performance Data Provider plug-in and the tasks through the platform.
    /// </summary>
    public class PerformanceDataProviderComponent : PlatformComponentAdapter
    {
        /// <summary>
        /// Initializes the component.
        /// </summary>
        public PerformanceDataProviderComponent(IPlatform platform, IModelsMapper modelsMapper)
            : base(platform, modelsMapper)
        {
        }

        /// <summary>
        /// Runs a plug-in command and maps its value to <typeparamref name="T"/>; throws with the plug-in's message when it fails.
        /// </summary>
        public T ExecutePluginCommand<T>(string commandName, params object[] args)
        {
            var result = ExecutePluginCommand(commandName, args);
            if (!result.IsSuccess)
            {
                throw new InvalidOperationException(result.Message);
            }

            return ModelsMapper.Map<T>(result.GetResult());
        }

        /// <summary>
        /// The task with its state and result (the value of a completed task, the message of a failed one); null when unknown.
        /// </summary>
        public TaskModel GetTask(string taskId)
        {
            var dto = Platform.GetTaskManager().GetTask(taskId)?.GetDto();
            if (dto == null)
            {
                return null;
            }

            var task = ModelsMapper.Map<TaskModel>(dto);
            if (dto.Result != null)
            {
                task.Result = new TaskResultModel { Value = ModelsMapper.MapToModel(dto.Result.GetResult()), Message = dto.Result.Message };
            }

            return task;
        }
    }
}
