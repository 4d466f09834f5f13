using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.Configuration.Counters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LanroLia.PerformanceManagement.LogsManagement.Updater
{
    /// <summary>
    /// The data listener that is responsible to read the log, 
    /// that matches the listener counter, contents from the endpoint.
    /// </summary>
    class PerformanceLogDataPipeline
    {
        /// <summary>
        /// Represents the current state of the pipeline
        /// </summary>
        public enum EPipelineState
        {
            /// <summary>
            /// Indicated whether performance log reader is suspended
            /// </summary>
            Suspended = 0, 
            /// <summary>
            /// Indicated whether performance log reader is active
            /// </summary>
            Active = 1
        }

        /// <summary>
        /// Gets the endpoint instanse that designed for the connectivity with the source of the performance data
        /// </summary>
        public IPerformanceLogEndpoint LogProviderEndpoint;
        /// <summary>
        /// Gets the log where receiving performance data will be stored
        /// </summary>
        public IPerformanceLog LogStore;
        /// <summary>
        /// The authentication data required to oauthorize the current session to the local destination
        /// wher performance data will be saved
        /// </summary>
        public AuthenticationData AuthToDownloadPath;
        /// <summary>
        /// The approximate date from which the data has to be collected
        /// </summary>
        public DateTime CollectFromTimeUtc;
        /// <summary>
        /// The update timeframe in millisecond that indicated how often need to update current perforamnce log instance
        /// </summary>
        public ulong UpdateTimeframe;
        /// <summary>
        /// The corresponded performance counter log instance that is designed how often need to update log data
        /// </summary>
        public PerformanceCounterDataCollector PerformanceCounter;
        /// <summary>
        /// Gets the state of the performance listenet
        /// </summary>
        public EPipelineState State { get; set; } = EPipelineState.Active;

        /// <summary>
        /// Asynchronously gets the data stream from the endpoint.
        /// </summary>
        /// <returns>Task that represents the asynchronous reading operation.
        /// The task result will be NULL if no operation needed.</returns>
        public Task ReadNewDataAsync()
        {
            if (_currentTask != null && !_currentTask.IsCompleted)
            {
                _logger?.Debug("Skip new performance data reading [Reason:'Previews task is not completed yet']");
                // Same result type as a running read, so every returned task is a
                // Task<IEnumerable<PerformanceLogDataChunk>> whose null result means nothing was
                // read.
                return Task.FromResult((IEnumerable<PerformanceLogDataChunk>)null);
            }

            if (CollectFromTimeUtc != default(DateTime))
            {
                // UpdateTimeframe is in milliseconds. For example, with 15000 and
                // CollectFromTimeUtc 10 s ago, the read is skipped. A start time in the future
                // gives a negative elapsed time and also skips.
                var need2Wait = (DateTime.UtcNow.Subtract(CollectFromTimeUtc).TotalMilliseconds < UpdateTimeframe);
                if (need2Wait)
                {
                    _logger?.Debug("Skip new performance data reading [Reason:'Need more time to wait until the new performance data will be updated on linked host']");
                    return Task.FromResult((IEnumerable<PerformanceLogDataChunk>)null);
                }
            }

            if (this.State == EPipelineState.Suspended)
            {
                _logger?.Debug("Skip new performance data reading [Reason:'Current pipeline is Suspended']");
                return Task.FromResult((IEnumerable<PerformanceLogDataChunk>)null);
            }

            _logger.Trace("Do receive new log data...");

            _currentTask = Task.Run(() =>
                {
                    return DoGetNewLogsData();
                })
                .ContinueWith((tskBase) =>
            {
                // If the read threw, Result rethrows it in an AggregateException, this task faults
                // and _currentTask is not cleared. A faulted task counts as completed, so the next
                // call still proceeds.
                return OnCurrentPipeLineFinished(tskBase.Result);
            });

            return _currentTask;
        }

        IEnumerable<PerformanceLogDataChunk> DoGetNewLogsData()
        {
            IEnumerable<IPerformanceLogResource> hostPerformanceUpdates =
                LogProviderEndpoint.DownloadLogResources(PerformanceCounter.FileName, CollectFromTimeUtc, LogStore.GetUNCName(), AuthToDownloadPath);
            // Null and empty are both treated as no data. CollectFromTimeUtc stays unchanged, so
            // the next read asks again from the same time.
            if (hostPerformanceUpdates == null)
            {
                _logger?.Warn($"No log data found for the collector [name :{LogStore.DataCollectorName}] and date '{CollectFromTimeUtc.ToString()}'");
                return null;
            }

            if (hostPerformanceUpdates.Count() == 0)
            {
                _logger?.Warn($"No log data found for the collector [name :{LogStore.DataCollectorName}] and date '{CollectFromTimeUtc.ToString()}'");
                return null;
            }

            var newRecords = LogStore.CommitLogResources(hostPerformanceUpdates);
            foreach (var record in newRecords)
            {
                // Only moves the start to a later LastTimeUtc; an earlier chunk never moves it
                // back.
                if (record.LastTimeUtc > CollectFromTimeUtc)
                {
                    CollectFromTimeUtc = record.LastTimeUtc;
                }
            }
            // Added even when no record was newer, so every committed batch moves the start
            // forward. For example, a newest LastTimeUtc of 10:00:00 gives 10:00:02. The wait
            // check in ReadNewDataAsync then measures UpdateTimeframe from this advanced value.
            CollectFromTimeUtc = CollectFromTimeUtc.AddSeconds(2);

            return newRecords;
        }

        IEnumerable<PerformanceLogDataChunk> OnCurrentPipeLineFinished(IEnumerable<PerformanceLogDataChunk> result)
        {
            _currentTask = null;
            return result;
        }
        
        Task _currentTask = null;

        static readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
