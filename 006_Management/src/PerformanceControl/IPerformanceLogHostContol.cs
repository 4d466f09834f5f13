/*
 * Declares how one host's performance data collection is controlled: connecting, installing,
 * reading or deleting a named collector set from its XML configuration, starting, stopping or
 * restarting collection, downloading log updates and removing logs.
 */
using System.Collections.Generic;
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.PerformanceControl.DTO;

namespace LanroLia.PerformanceManagement.PerformanceControl
{
    /// <summary>
    /// Controls the performance data collection on a host.
    /// </summary>
    internal interface IPerformanceLogHostContol
    {
        bool Connect(bool needCheckState);
        /// <summary>
        /// The start date comes here as a string, where
        /// IPerformanceLogEndpoint.DownloadLogResources takes a DateTime.
        /// </summary>
        List<DtoPerformanceLogUpdateInfo> DownloadPerformanceUpdates(string performanceCounterFileTemplate, string fromDateUtcBinary, string pathToDownload, AuthenticationData authToDownloadPath);
        DtoPerformanceDataCollectorSetInfo InstallCollectorSet(string xmlConfigurationData, string dataCollectorSetName);
        DtoPerformanceDataCollectorSetInfo GetCollectorSet(string dataCollectorSetName);
        void DeleteCollectorSet(string dataCollectorSetName);
        void StartDataCollecting(string dataCollectorSetName);
        void StopDataCollecting(string dataCollectorSetName);
        void RestartDataCollecting(string dataCollectorSetName);
        void RemoveRemoteEventTask();
        void RemovePerformanceLogs(string dataCollectorSetName);
    }
}
