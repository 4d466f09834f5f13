using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.LogsManagement.Store;
using LanroLia.PerformanceManagement.PerformanceControl;
using LanroLia.PerformanceManagement.PerformanceControl.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// Represents the state of the host that is a source for the performance log data
    /// </summary>
    internal class PerformanceLogHostEndpoint : IPerformanceLogEndpoint, IDisposable
    {
        protected string _hostName;
        protected string _hostDomain;
        protected AuthenticationData _authData;

        /// <summary>
        /// Null after Disconnect. Every member calls through "?.", so later calls do nothing and
        /// return null.
        /// </summary>
        IPerformanceLogHostContol _hostControlInstance = null;

        public PerformanceLogHostEndpoint(string hostName, string domainName, AuthenticationData authData, bool needCheckState)
        {
            _hostName = hostName;
            _hostDomain = domainName;
            _authData = authData;

            // Connects during construction, so creating an endpoint already contacts the host.
            Connect(needCheckState);
        }

        /// <summary>
        /// Host name associated with the current endpoint
        /// </summary>
        public string Name
        {
            get { return _hostName; }
        }

        /// <summary>
        /// Connects performance host control. This method have to be called to check the current status
        /// of the host control. 
        /// </summary>
        /// <param name="needCheckState">Indicates that need to check remote host state before connect. If remote host have
        /// unappropriate version, remote host will be updated</param>
        public void Connect(bool needCheckState)
        {
            // Each call replaces the previous control with a fresh one and drops the old one.
            _hostControlInstance = CreateHostControlInstance();
            _hostControlInstance?.Connect(needCheckState);
        }

        /// <summary>
        /// Disconnects the host endpoint from the currently active control
        /// </summary>
        public void Disconnect()
        {
            // Only drops the reference and makes no call to the host control.
            _hostControlInstance = null;
        }

        public DtoPerformanceDataCollectorSetInfo InstallCollectorSet(string xmlConfigurationData, string dataCollectorSetName)
        {
            return _hostControlInstance?.InstallCollectorSet(xmlConfigurationData, dataCollectorSetName);
        }

        public DtoPerformanceDataCollectorSetInfo GetCollectorSetInfo(string dataCollectorSetName)
        {
            return _hostControlInstance?.GetCollectorSet(dataCollectorSetName);
        }

        public void DeleteCollectorSet(string dataCollectorSet)
        {
            _hostControlInstance?.DeleteCollectorSet(dataCollectorSet);
        }

        public void StartDataCollecting(string dataCollectorSet)
        {
            _hostControlInstance?.StartDataCollecting(dataCollectorSet);
        }

        public void StopDataCollecting(string dataCollectorSet)
        {
            _hostControlInstance?.StopDataCollecting(dataCollectorSet);
        }

        public void RestartDataCollecting(string dataCollectorSet)
        {
            _hostControlInstance?.RestartDataCollecting(dataCollectorSet);
        }

        public void RemoveRemoteEventTask()
        {
            _hostControlInstance?.RemoveRemoteEventTask();
        }

        public void RemovePerformanceLogs(string dataCollectorSetName)
        {
            _hostControlInstance?.RemovePerformanceLogs(dataCollectorSetName);
        }

        /// <summary>
        /// Gets the log resources related to the host endpoint
        /// </summary>
        /// <param name="performanceCounterFileTemplate">The file template that required to filter alien logs</param>
        /// <param name="searchFromDateUtc">The approximate date from which to look for in log.</param>
        /// <param name="pathToDownload">The destination UNC/URL path to download all updated performance data</param>
        /// <param name="authToDownloadPath">The authentication data required to oauthorize the current session to the downloadPath</param>
        /// <returns>List of the performance logs modified after provided date </returns>
        public virtual IEnumerable<IPerformanceLogResource> DownloadLogResources(string performanceCounterFileTemplate,
            DateTime searchFromDateUtc, string pathToDownload, AuthenticationData authToDownloadPath)
        {
            // The date travels as the ToBinary Int64 in text, which keeps ticks and Kind exactly.
            // The receiver must use DateTime.FromBinary on the parsed long.
            var updates = _hostControlInstance?.DownloadPerformanceUpdates(performanceCounterFileTemplate,
                    searchFromDateUtc.ToBinary().ToString(), pathToDownload, authToDownloadPath);
            // Null means there was no control or no result, as distinct from an empty list. ToList
            // materialises the resources once, so they are not re-created on each enumeration.
            return 
                updates == null ? null:
                updates.Select(logData =>
                new PerformanceLogUpdateFileResource(logData.LogResource)).ToList();
        }

        private IPerformanceLogHostContol CreateHostControlInstance()
        {
            // Always the Windows host control, whatever the host.
            return new PerformanceLogWinHostControl(_hostName, _hostDomain, _authData);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Repeated Dispose calls are no-ops. With no finalizer, disposing is always true here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Disconnect();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
