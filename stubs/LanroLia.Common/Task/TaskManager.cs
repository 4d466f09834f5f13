// Stand-in for the LanroLia platform framework: background tasks of the platform, with state and result.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using LanroLia.Common.Command;
using LanroLia.Common.DTO;
using LanroLia.DTO;

namespace LanroLia.Common.Task
{
    public enum ETaskState
    {
        Running,
        Completed,
        Failed
    }

    /// <summary>
    /// Runs commands as background tasks and keeps them.
    /// </summary>
    public interface ITaskManager
    {
        IEnumerable<PlatformTask> GetTasks();

        /// <summary>
        /// The task of <paramref name="taskId"/>; null when unknown.
        /// </summary>
        PlatformTask GetTask(string taskId);

        /// <summary>
        /// Starts <paramref name="work"/> in the background as a new task.
        /// </summary>
        PlatformTask Run(string name, Func<ICommandExecutionContext, DtoOperationResult> work);
    }

    public class TaskManager : ITaskManager
    {
        private readonly ConcurrentDictionary<string, PlatformTask> _tasks = new ConcurrentDictionary<string, PlatformTask>();

        public IEnumerable<PlatformTask> GetTasks()
        {
            return _tasks.Values.OrderBy(t => t.StartTimeUtc).ToList();
        }

        public PlatformTask GetTask(string taskId)
        {
            return taskId != null && _tasks.TryGetValue(taskId, out var task) ? task : null;
        }

        public PlatformTask Run(string name, Func<ICommandExecutionContext, DtoOperationResult> work)
        {
            var task = new PlatformTask(name);
            _tasks[task.Id] = task;
            System.Threading.Tasks.Task.Run(() =>
            {
                DtoOperationResult result;
                try
                {
                    result = work(task);
                }
                catch (Exception e)
                {
                    result = DtoOperationResult.Failed(e);
                }

                task.Finish(result ?? DtoOperationResult.Complete((string)null));
            });
            return task;
        }
    }

    /// <summary>
    /// A background task: its state, and its result once finished.
    /// </summary>
    public class PlatformTask : ICommandExecutionContext
    {
        public PlatformTask(string name)
        {
            Id = Guid.NewGuid().ToString();
            Name = name;
            StartTimeUtc = DateTime.UtcNow;
        }

        public string Id { get; }
        public string Name { get; }
        public ETaskState State { get; private set; }
        public DateTime StartTimeUtc { get; }
        public DateTime? EndTimeUtc { get; private set; }
        public DtoOperationResult Result { get; private set; }

        internal void Finish(DtoOperationResult result)
        {
            Result = result;
            EndTimeUtc = DateTime.UtcNow;
            State = result.IsSuccess ? ETaskState.Completed : ETaskState.Failed;
        }

        public DtoTask GetDto()
        {
            return new DtoTask { Id = Id, Name = Name, State = State, StartTimeUtc = StartTimeUtc, EndTimeUtc = EndTimeUtc, Result = Result };
        }
    }
}

namespace LanroLia.Common.DTO
{
    /// <summary>
    /// State and result of a platform task.
    /// </summary>
    [Serializable]
    public class DtoTask : DtoBase
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public LanroLia.Common.Task.ETaskState State { get; set; }
        public DateTime StartTimeUtc { get; set; }
        public DateTime? EndTimeUtc { get; set; }
        public DtoOperationResult Result { get; set; }
    }
}
