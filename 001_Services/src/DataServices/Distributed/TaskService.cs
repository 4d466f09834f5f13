/*
 * Provides task data from two sources. A single task comes from the data provider adapter. The
 * full list is read from the platform task manager, converted to DTOs and mapped to TaskModel with
 * the adapter's models mapper.
 */
using System.Collections.Generic;
using System.Linq;
using LanroLia.Common;
using LanroLia.Common.Data.Model;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.DTO;
using LanroLia.Common.InterfaceProvider.Rest;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Common.Task;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Components;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices.Distributed
{
    internal sealed class TaskService : DistributedDataService<TaskModel>, ITaskService
    {
        private readonly PerformanceDataProviderComponent _adapter;
        private readonly ITaskManager _taskManager;

        public TaskService(IPlatform platform, PerformanceDataProviderComponent adapterInstance) : base(platform)
        {
            _adapter = adapterInstance;
            _taskManager = platform.GetTaskManager();
        }

        /// <inheritdoc />
        public TaskModel GetTask(string taskId)
        {
            return _adapter.GetTask(taskId);
        }

        /// <summary>
        /// Gets all tasks
        /// </summary>
        public TaskCollectionModel GetTasks()
        {
           // Each task is projected to its DTO so the shared mapper can turn DTOs into REST
           // models. ToList below fixes the mapped sequence into the returned collection.
           IEnumerable<DtoTask> dtos =   _taskManager.GetTasks().Select( i=> i.GetDto());
           IEnumerable<TaskModel> tasks = _adapter.ModelsMapper.MapItems<TaskModel>(dtos); 

           return new TaskCollectionModel
           {
             Members  = tasks.ToList()
           };
        }
    }
}
