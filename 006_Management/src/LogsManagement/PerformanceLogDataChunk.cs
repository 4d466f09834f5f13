using System;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// Represents the pack of the performance log data collected from the contexts
    /// </summary>
    public class PerformanceLogDataChunk
    {
        public string HostName;
        public string DataCollectorName;
        public string DataSetName;
        /// <summary>
        /// Reader for this chunk's log data. The other fields name its host, collector and data
        /// set.
        /// </summary>
        public IPerformanceLogResourceReader LogData;
        public DateTime FirstTimeUtc;
        public DateTime LastTimeUtc;
    }
}
