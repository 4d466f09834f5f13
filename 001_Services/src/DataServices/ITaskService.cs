using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices
{
    /// <summary>
    /// The platform's tasks.
    /// </summary>
    public interface ITaskService : IDataService
    {
        /// <summary>
        /// The task with its state and result; null when unknown.
        /// </summary>
        TaskModel GetTask(string taskId);

        /// <summary>
        /// All tasks of the platform.
        /// </summary>
        TaskCollectionModel GetTasks();
    }
}
