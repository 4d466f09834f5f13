// Stand-in for the Aerospike-backed metric store: the client interface.
using System.Collections.Generic;
using LanroLia.Performance.Client.DTO;

namespace LanroLia.Performance.Client
{
    /// <summary>
    /// Reads metric records from the metric store.
    /// </summary>
    public interface IPerformanceClient
    {
        /// <summary>
        /// Records of <typeparamref name="T"/>'s measurement in the query's table and time range.
        /// </summary>
        IEnumerable<T> GetMetrics<T>(GetMetricsQuery query) where T : DtoMetricBase;
    }
}
