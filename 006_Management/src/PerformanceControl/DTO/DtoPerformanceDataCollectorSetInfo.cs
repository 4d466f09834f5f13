using System.Collections.Generic;

namespace LanroLia.PerformanceManagement.PerformanceControl.DTO
{
    /// <summary>
    /// Provides the main information about the state of the specific performance data collector
    /// </summary>
    public class DtoPerformanceDataCollectorSetInfo
    {
        public int Status { get; set; }
        public int SerialNumber { get; set; }
        /// <summary>
        /// Nothing here initialises the list, so it may be null.
        /// </summary>
        public List<string> Counters { get; set; }
    }
}
