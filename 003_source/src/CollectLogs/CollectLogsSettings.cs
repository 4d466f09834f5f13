using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Collect logs settings model. 
    /// </summary>
    public class CollectLogsSettings : ModelBase
    {
        /// <summary>
        /// Include web server logs.
        /// </summary>
        [DataMember( Name = "includeWebServerLogs" )]
        public Boolean IncludeWebServerLogs
        {
            get;
            set;
        }

        /// <summary>
        /// Include hardware logs.
        /// </summary>
        [DataMember( Name = "includeHardwareLogs" )]
        public Boolean IncludeHardwareLogs
        {
            get;
            set;
        }

        /// <summary>
        /// Unlike the two flags above, neither this nor ApiPort sets a DataMember name, so no
        /// camel-case wire name is declared for them.
        /// </summary>
        public Boolean IsHttps
        {
            get;
            set;
        }

        /// <summary>
        /// Api port.
        /// </summary>
        public Int32 ApiPort
        {
            // Zero when never assigned; no range check is made.
            get;
            set;
        }
    }
}
