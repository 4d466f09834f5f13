using System;
using System.Linq;
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.CountersStore.EntityStore;
using LanroLia.PerformanceManagement.CountersStore.InMemoryStore;
using LanroLia.PerformanceManagement.LogsManagement;
using LanroLia.PerformanceManagement.LogsManagement.Store;
using LanroLia.PerformanceManagement.LogsManagement.Updater;
using LanroLia.Utils;
using Microsoft.Extensions.Configuration;
using NLog;

namespace LanroLia.PerformanceManagement
{
    /// <summary>
    /// The performance logs manager: joins the log storage, the counters store, the log updater and the hosts' collector sets.
    /// </summary>
    public class Logman : Singleton<Logman>
    {
        /// <summary>
        /// Settings section read by <see cref="Initialize"/>.
        /// </summary>
        public const string SettingsSection = "PerformanceManagement";

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        private IPerformanceLogsStorage _logStorage;
        private IPerformanceCountersStorage _countersStore;
        private PerformanceLogsUpdater _logsUpdater;

        private Logman()
        {
        }

        /// <summary>
        /// Creates the log storage, the counters store chosen by settings and the log updater, and starts the updater.
        /// </summary>
        /// <param name="configuration">Settings with the section <see cref="SettingsSection"/>.</param>
        /// <param name="environmentConfigurator">Prepares the share of the log storage; may be null.</param>
        public void Initialize(IConfigurationRoot configuration, LogmanEnvironmentConfigurator environmentConfigurator)
        {
            var settings = configuration.GetSection(SettingsSection);
            // When a configurator is given, its HostIp replaces StorageHostName as the machine
            // name that hosts use to reach the share.
            _logStorage = new PerformanceLogsFsStorage(new PerformanceLogsFsStorage.CreationContext
            {
                StorageRootPath = settings["StorageRootPath"],
                StorageRemotePath = settings["StorageShareName"],
                StorageRootNameForRemoteAccess = environmentConfigurator?.HostIp ?? settings["StorageHostName"],
                StorageRemoteAccessUser = settings["StorageUser"],
                StorageRemoteAccessPwd = settings["StoragePassword"],
                DeleteFileAfterRead = settings.GetValue<bool>("DeleteLogsAfterRead")
            });
            _logStorage.Connect();
            // Configure takes the root path and credentials from the storage, so it runs only
            // after the storage is created and connected.
            environmentConfigurator?.Configure(_logStorage.StorageRootPath, settings["StorageShareName"], _logStorage.Authentication);

            // Any value other than "Sqlite" (case-insensitive), including a missing setting,
            // selects the in-memory store.
            _countersStore = string.Equals(settings["CountersStore"], "Sqlite", StringComparison.OrdinalIgnoreCase)
                ? new DbPerformanceCountersEF(settings["CountersStoreConnectionString"])
                : new DbPerformanceCountersInMemory();
            _countersStore.Connect();

            // Created after both stores are connected, because the updater is given both. Missing
            // interval settings are passed as null.
            _logsUpdater = new PerformanceLogsUpdater(_logStorage, _countersStore,
                settings.GetValue<int?>("UpdateIntervalInSeconds"), settings.GetValue<int?>("DeleteFilesAfterDays"));
            _logsUpdater.Run();
            _logger.Info($"Performance logs manager initialized [Store:'{_countersStore.GetType().Name}', Storage:'{_logStorage.StorageRootPath}']");
        }

        /// <summary>
        /// Opens a monitor of the stored samples of a host's collector set.
        /// </summary>
        public PerformanceMonitor OpenMonitor(string hostName, DataCollectorSet collectorSet)
        {
            // Counter names are lower-cased before they reach the monitor. The provider is null
            // when the host or collector is not registered in the store.
            return new PerformanceMonitor(hostName, _countersStore.GetPerformanceDataProvider(hostName, collectorSet.Name),
                collectorSet.GetPerformanceCountersList().Select(c => c.ToLowerInvariant()));
        }

        public IPerformanceCountersRegistry GetPerformanceCountersRegistry()
        {
            return _countersStore?.GetPerformanceCountersRegistry();
        }

        #region Remote hosts

        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, PerformanceLogHostEndpoint> _endpoints =
            new System.Collections.Concurrent.ConcurrentDictionary<string, PerformanceLogHostEndpoint>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Installs the collector set on the host and registers it with the log storage, the counters store and the log updater.
        /// </summary>
        public DataCollectorSet BindPerformanceCollector(DataCollectorSet collectorSet, string hostName, string hostDomain, AuthenticationData hostAuthData)
        {
            var endpoint = new PerformanceLogHostEndpoint(hostName, hostDomain, hostAuthData, true);
            // A failed install is only logged, and registration goes on.
            if (endpoint.InstallCollectorSet(collectorSet.ToXmlString(), collectorSet.Name) == null)
            {
                _logger.Error($"Data collector set [Name:'{collectorSet.Name}'] is not installed on the host [Name:'{hostName}']");
            }

            var log = _logStorage.RegisterPerformanceCollector(hostName, collectorSet);
            _countersStore.RegisterPerformanceCollector(hostName, collectorSet);
            // With the in-memory store this is the current time.
            var collectFromUtc = _countersStore.GetLastUpdateDate(hostName, collectorSet.Name);
            foreach (var collector in collectorSet.Collectors.OfType<Configuration.Counters.PerformanceCounterDataCollector>())
            {
                _logsUpdater.RegisterPerformanceCollector(collector, endpoint, log, collectFromUtc);
            }

            // The key is "host\collector" and the dictionary ignores case, so host names that
            // differ only in case share one entry.
            _endpoints[hostName + '\\' + collectorSet.Name] = endpoint;
            return collectorSet;
        }

        /// <summary>
        /// Stops and deletes the collector set on the host, removes its logs there and its stored counters here.
        /// </summary>
        public void UnbindPerformanceCollector(string collectorSetName, string hostName, string hostDomain, AuthenticationData hostAuthData)
        {
            // If no endpoint was bound, a temporary one is created. Either endpoint is disposed
            // after the remote cleanup, since it has left _endpoints.
            _endpoints.TryRemove(hostName + '\\' + collectorSetName, out var endpoint);
            _logsUpdater.UnregisterDataCollector(hostName, collectorSetName);
            using (endpoint ??= new PerformanceLogHostEndpoint(hostName, hostDomain, hostAuthData, false))
            {
                endpoint.StopDataCollecting(collectorSetName);
                endpoint.DeleteCollectorSet(collectorSetName);
                endpoint.RemoveRemoteEventTask();
                endpoint.RemovePerformanceLogs(collectorSetName);
            }
            // With the in-memory store this drops every collector of the host, not only this one.
            _countersStore.RemoveHostCounters(hostName, collectorSetName);
        }

        /// <summary>
        /// Reinstalls the collector set when the host lacks it or its counters differ; otherwise restarts it when asked.
        /// </summary>
        public void CheckCollectorSet(DataCollectorSet collectorSet, string hostName, string hostDomain, AuthenticationData hostAuthData, bool needRestart)
        {
            var bound = _endpoints.TryGetValue(hostName + '\\' + collectorSet.Name, out var endpoint);
            // Only a temporary endpoint is disposed here. A bound endpoint stays open in
            // _endpoints.
            using var created = bound ? null : new PerformanceLogHostEndpoint(hostName, hostDomain, hostAuthData, false);
            endpoint ??= created;

            var installed = endpoint.GetCollectorSetInfo(collectorSet.Name);
            // The comparison ignores case and order. Missing set info or a missing counter list
            // also forces a reinstall. For example, installed {"\A\B"} equals configured {"\a\b"}.
            if (installed?.Counters == null || !installed.Counters.ToHashSet(StringComparer.OrdinalIgnoreCase).SetEquals(collectorSet.GetPerformanceCountersList()))
            {
                _logger.Warn($"Reinstalling data collector set [Name:'{collectorSet.Name}'] on the host [Name:'{hostName}']");
                endpoint.Connect(true);
                endpoint.InstallCollectorSet(collectorSet.ToXmlString(), collectorSet.Name);
            }
            else if (needRestart)
            {
                endpoint.RestartDataCollecting(collectorSet.Name);
            }
        }

        /// <summary>
        /// Resumes (true) or suspends (false) fetching the host's logs.
        /// </summary>
        public void SetNodeWatchingData(string hostName, bool state)
        {
            if (state)
                _logsUpdater.StartNodeWatchingData(hostName);
            else
                _logsUpdater.StopNodeWatchingData(hostName);
        }

        /// <summary>
        /// Stops the log updater and disconnects the stores.
        /// </summary>
        public void StopLogman()
        {
            _logsUpdater?.Stop();
            _countersStore?.Disconnect();
            _logStorage?.Disconnect();
            // Endpoints are disposed after the updater has stopped.
            foreach (var endpoint in _endpoints.Values)
            {
                endpoint.Dispose();
            }
            _endpoints.Clear();
        }

        /// <summary>
        /// Prepares this machine for the hosts' uploads: the share user and the share of the log storage.
        /// </summary>
        public class LogmanEnvironmentConfigurator
        {
            private readonly ShareFolder _shareAction;
            private readonly AddUser _addUserAction;

            /// <summary>
            /// Name or address of this machine that the hosts use in the share's UNC path.
            /// </summary>
            public string HostIp { get; }

            public LogmanEnvironmentConfigurator(ShareFolder shareAction, AddUser addUserAction, string hostIp)
            {
                _shareAction = shareAction;
                _addUserAction = addUserAction;
                HostIp = hostIp;
            }

            /// <summary>
            /// Adds the share user and shares the storage folder for it.
            /// </summary>
            public void Configure(string storageRootPath, string shareName, AuthenticationData shareUser)
            {
                // The user is added before the folder is shared, because the share grants access
                // to that login. Null actions are skipped.
                _addUserAction?.Invoke(shareUser.Login, shareUser.Password);
                _shareAction?.Invoke(storageRootPath, shareName, shareUser.Login);
            }
        }

        #endregion
    }
}
