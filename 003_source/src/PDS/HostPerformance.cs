using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LanroLia.Common.Data.Model;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Host performance model.
    /// </summary>
    public class HostPerformance : ModelBase
    {
        /// <summary>
        /// Cluster name
        /// </summary>
        [DataMember(Name="hostGroupName")]
        public String HostGroupName { get; set; }

        /// <summary>
        /// Time range for counters data.
        /// </summary>
        [DataMember(Name="timeRange")]
        public PerformanceTimeRange TimeRange { get; set; }

        /// <summary>
        /// Counters header.
        /// </summary>
        [DataMember(Name="dataHeader")]
        public List<PerformanceDataColumn> DataHeader { get; set; }

        /// <summary>
        /// Counters data
        /// </summary>
        [DataMember(Name="data")]
        public List<PerformanceRecord> Data { get; set; }
    }
}
