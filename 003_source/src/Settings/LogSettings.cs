/*
 * Carries one integer log level, serialized under the "logLevel" data member of a data contract.
 */
using System;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    [DataContract]
    public class LogSettings
    {
        [DataMember(Name = "logLevel")]
        public Int32 LogLevel
        {
            get;
            set;
        }
    }
}
