using System;
using System.Collections.Generic;

namespace LanroLia.PerformanceManagement.CountersStore
{
    /// <summary>
    /// Gives the stored samples of a host's collector.
    /// </summary>
    public interface IPerformanceDataProvider
    {
        /// <summary>
        /// Samples of the counters in the time range; the last sample of each counter when no range is given.
        /// </summary>
        IEnumerable<PerformanceCounterEntry> SelectPerformanceData(IEnumerable<string> counterNames, DateTime fromUtc = default, DateTime toUtc = default);
    }
}
