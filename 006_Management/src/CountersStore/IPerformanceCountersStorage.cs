/*
 * Logman connects this store first, registers each host's collector set in it on bind and removes
 * that set's counters on unbind.
 */
using System;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.LogsManagement;

namespace LanroLia.PerformanceManagement.CountersStore
{
    /// <summary>
    /// Store of the performance counter samples of all hosts.
    /// </summary>
    public interface IPerformanceCountersStorage
    {
        void Connect();
        void Disconnect();
        void RegisterPerformanceCollector(string hostName, DataCollectorSet collectorSet);
        IPerformanceDataProvider GetPerformanceDataProvider(string hostName, string performanceCollectorName);
        long BulkInsertCounters(string hostName, string performanceCollectorName, IPerformanceLogResourceReader data);
        void RemoveHostCounters(string hostName, string performanceCollectorName);
        IPerformanceCountersRegistry GetPerformanceCountersRegistry();
        /// <summary>
        /// Logman reads this right after registering a set and hands it to the log updater as the
        /// start of collection.
        /// </summary>
        DateTime GetLastUpdateDate(string hostName, string performanceCollectorName);
    }
}
