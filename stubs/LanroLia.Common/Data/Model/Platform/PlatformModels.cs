// Stand-in for the LanroLia platform framework: REST models of platform tasks and errors.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LanroLia.Common.Data.Model.Platform
{
    /// <summary>
    /// A platform task.
    /// </summary>
    [DataContract]
    public class TaskModel : ModelObject
    {
        /// <summary>Running, Completed or Failed.</summary>
        [DataMember(Name = "state")]
        public string State { get; set; }

        /// <summary>Start time (UTC).</summary>
        [DataMember(Name = "startTimeUtc")]
        public DateTime StartTimeUtc { get; set; }

        /// <summary>End time (UTC) of a finished task.</summary>
        [DataMember(Name = "endTimeUtc")]
        public DateTime? EndTimeUtc { get; set; }

        /// <summary>Result of a finished task.</summary>
        [DataMember(Name = "result")]
        public TaskResultModel Result { get; set; }
    }

    /// <summary>
    /// Result of a finished task: its value, or the failure message.
    /// </summary>
    [DataContract]
    public class TaskResultModel : ModelBase
    {
        /// <summary>Value of a completed task.</summary>
        [DataMember(Name = "value")]
        public object Value { get; set; }

        /// <summary>Message of a failed task.</summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    /// <summary>
    /// The platform's tasks.
    /// </summary>
    [DataContract]
    public class TaskCollectionModel : ModelBase
    {
        /// <summary>Tasks.</summary>
        [DataMember(Name = "members")]
        public List<TaskModel> Members { get; set; }
    }

    /// <summary>
    /// Error answer.
    /// </summary>
    [DataContract]
    public class ErrorModel : ModelBase
    {
        /// <summary>HTTP status code.</summary>
        [DataMember(Name = "code")]
        public int Code { get; set; }

        /// <summary>What went wrong.</summary>
        [DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
