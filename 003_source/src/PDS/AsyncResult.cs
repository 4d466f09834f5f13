using System;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Asynchronous operation result model.
    /// </summary>
    public class AsyncResult : ModelBase
    {
        /// <summary>
        /// Task id.
        /// </summary>
        [DataMember( Name = "taskId" )]
        public String TaskId { get; set; }

        /// <summary>
        /// Init object.
        /// </summary>
        public AsyncResult()
        {
        }

        /// <summary>
        /// Init async result.
        /// </summary>
        /// <param name="taskId">Task id.</param>
        public AsyncResult( String taskId )
        {
            // Whitespace-only ids are rejected as well as null and empty; the parameterless
            // constructor skips this check so serializers can create instances.
            if ( String.IsNullOrWhiteSpace( taskId ) )
            {
                throw new ArgumentException( "Task id is empty.", nameof( taskId ) );
            }

            this.TaskId = taskId;
        }
    }
}
