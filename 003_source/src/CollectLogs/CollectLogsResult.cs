using System;
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Collect logs result model.
    /// </summary>
    public class CollectLogsResult : ModelBase
    {
        /// <summary>
        /// Logs collect URL.
        /// </summary>
        [DataMember( Name = "logsUrl" )]
        public String LogsURL {
            // Location of the collected logs; stays null until something assigns it.
            get;
            set;
        }
    }
}
