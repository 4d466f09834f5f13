/*
 * Declares the storage of every host's performance logs: its credentials and root path, Connect
 * and Disconnect, and getting a host's log by registering a collector set.
 */
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.Configuration;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// Storage of the performance logs of all hosts.
    /// </summary>
    public interface IPerformanceLogsStorage
    {
        AuthenticationData Authentication { get; }
        string StorageRootPath { get; }
        IPerformanceLog RegisterPerformanceCollector(string hostName, DataCollectorSet collectorSet);
        /// <summary>
        /// Looks a log up by host and collector name.
        /// </summary>
        IPerformanceLog GetLog(string hostName, string collectorName);
        void Connect();
        void Disconnect();
    }
}
