using System.Collections.Generic;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// Reads the counter samples of one performance log resource, one sample at a time.
    /// </summary>
    public interface IPerformanceLogResourceReader
    {
        PerformanceLogCounterSample Current { get; }
        void Open();
        void Close();
        bool IsEof();
        IEnumerable<PerformanceLogCounterInfo> GetCountersInfo();
        /// <summary>
        /// Open must be called first. Returns null, and clears Current, once every sample has been
        /// read.
        /// </summary>
        PerformanceLogCounterSample ReadNext();
    }
}
