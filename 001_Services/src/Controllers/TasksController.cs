/*
 * Serves task queries at api/v1/tasks: one task by id, or every task as a collection. The
 * ITaskService comes from the ModelController base. A single-task lookup goes through the
 * inherited not-found helper, while the list endpoint answers 200 whatever it finds.
 */
using LanroLia.Common;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanroLia.Common.Data.Model.Platform;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Controllers
{
    [Microsoft.AspNetCore.Mvc.Route("api/v1/tasks")]
    public class TasksController : ModelController<TaskModel, ITaskService>
    {
        public TasksController(IPlatform platform, IDataServiceRepository repository) : base(platform, repository)
        {
        }

        /// <summary>
        /// Get a running task by its unique identifier
        /// </summary>
        [HttpGet("{taskId}")]
        [Authorize]
        [ProducesResponseType(typeof(TaskModel), 200)]
        [ProducesResponseType(typeof(ErrorModel), 400)]
        [ProducesResponseType(typeof(ErrorModel), 401)]
        [ProducesResponseType(typeof(ErrorModel), 403)]
        [ProducesResponseType(typeof(ErrorModel), 404)]
        [ProducesResponseType(typeof(ErrorModel), 500)]
        public virtual IActionResult GetTask([FromRoute][Required] string taskId)
        {
            // The service fetches the task through the data provider adapter. A null result is
            // handed, together with the requested id, to the inherited OkOrNotFound helper.
            TaskModel task = Service.GetTask(taskId);
            return OkOrNotFound(task, taskId);
        }

        [HttpGet]
        [Authorize]
        [ProducesResponseType(typeof(TaskCollectionModel), 200)]
        [ProducesResponseType(typeof(ErrorModel), 400)]
        [ProducesResponseType(typeof(ErrorModel), 401)]
        [ProducesResponseType(typeof(ErrorModel), 403)]
        [ProducesResponseType(typeof(ErrorModel), 404)]
        [ProducesResponseType(typeof(ErrorModel), 500)]
        public virtual IActionResult GetTasks()
        {
            // The collection holds every task known to the platform task manager, so an empty
            // collection still returns 200 rather than 404.
            TaskCollectionModel tasks = Service.GetTasks();

            return Ok(tasks);
        }
    

    }
}
