using NLog;
using LanroLia.PerformanceManagement.Configuration.Counters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace LanroLia.PerformanceManagement.LogsManagement.Updater
{
    /// <summary>
    /// The class represents a background log data collector. 
    /// The instance of the class periodically read log data from log providers.
    /// </summary>
    internal class PerformanceLogsUpdater
    {
        /// <summary>
        /// Priority mode of the performance log data collector
        /// </summary>
        public enum ECollectorPriorityMode
        {
            /// <summary>
            /// High priority mode.
            /// The instance of the collector read log data from log provider sources with shortest periods.
            /// </summary>
            RealTime,

            /// <summary>
            /// Normal priority mode.
            /// The instance of the collector default read log data from log provider sources. 
            /// This will require additional processing on the 'log provider side' to convert binary counters to *.CSV files.
            /// </summary>            
            Normal
        }

        // The template for log file '={Host}@{Collector}*#*.csv'
        private const string LogFilesTemplate = "{0}@{1}*#*.csv";

        // Defines htw default update timeframe in seconds
        private const int DefaultUpdateIntervalInSecond = 120;


        /// <summary>
        /// List of the log data providers
        /// </summary>
        private ConcurrentDictionary<string, PerformanceLogDataPipeline> _logDataPipelines;


        /// <summary>
        /// The update time frame in seconds.
        /// </summary>
        private int _updateTimeInSecond;


        /// <summary>
        /// Authentication data for the access to the remote log update folder.
        /// </summary>
        private Common.Authentication.AuthenticationData _authToLogDownloadFolder;


        /// <summary>
        /// Cancellation tokens are using to stop the background monitor that collect the performance data. 
        /// </summary>
        private CancellationTokenSource _logUpdaterCancelationToken = new CancellationTokenSource();

        /// <summary>
        /// Separate from the collector's token, so Stop can end the collector before the watcher.
        /// </summary>
        private CancellationTokenSource _performanceUpdaterCancelationToken = new CancellationTokenSource();

        // The new log data queue is locked before updating
        private Queue<PerformanceLogDataChunk> _newLogDataQueue;

        /// <summary>
        /// This is task  that collect new log data.
        /// </summary>
        private Task _logsDataLoaderTask = null;

        /// <summary>
        /// The task that update the peformance data
        /// </summary>
        private Task _performanceDataUpdaterTask = null;

        /// <summary>
        /// Target storage where the performance logs stored
        /// </summary>
        private IPerformanceLogsStorage _perfLogStore;


        /// <summary>
        /// Storage where the performance data will be stored after the handling.
        /// </summary>
        private PerformanceManagement.CountersStore.IPerformanceCountersStorage _performanceDataStore = null;


        /// <summary>
        /// Clean up the update files after days passed
        /// </summary>
        private int? _deleteFileAfterDays;

        private static readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///  Initialize a new instance of the class.
        /// </summary>
        /// <param name="perfLogStore"></param>
        /// <param name="perfDataStore"></param>
        /// <param name="intervalInSecond"></param>
        /// <param name="deleteFilesAfterDays"></param>
        public PerformanceLogsUpdater(IPerformanceLogsStorage perfLogStore, 
            PerformanceManagement.CountersStore.IPerformanceCountersStorage perfDataStore, 
            int? intervalInSecond, int? deleteFilesAfterDays)
        {
            _perfLogStore = perfLogStore;
            _performanceDataStore = perfDataStore;
            _authToLogDownloadFolder = perfLogStore?.Authentication;

            _deleteFileAfterDays = deleteFilesAfterDays;

            // Null falls back to 120 seconds. The value is not checked, and GetNextUpdateTimeFrame
            // multiplies it by 1000 for Task.Delay, so only 0 to 2147483 seconds give a valid
            // delay.
            _updateTimeInSecond = intervalInSecond.HasValue ? intervalInSecond.Value : DefaultUpdateIntervalInSecond;

            _logDataPipelines = new ConcurrentDictionary<string, PerformanceLogDataPipeline>();
            // The queue is also the lock and Monitor object shared by the collector and the
            // watcher.
            _newLogDataQueue = new Queue<PerformanceLogDataChunk>();
        }

        /// <summary>
        ///  Start the data collector
        /// </summary>
        public void Run()
        {
            // Stop neither clears the tasks nor renews the token sources, so Run after Stop only
            // logs this warning.
            if (_logsDataLoaderTask != null)
            {
                _logger?.Warn("Performance log updater is already running");
                return;
            }

            // Start new collection task
            _logger?.Warn("Starting the performance log collector task ...");
            _logsDataLoaderTask = Task.Run(() => DoCollectLogData(_logUpdaterCancelationToken.Token));

            // Start new watcher task
            _logger?.Warn("Starting the performance log watcher task ...");
            _performanceDataUpdaterTask = Task.Run(() => DoWatchNewLogData(_performanceUpdaterCancelationToken.Token));

            _logger?.Warn("Performance log updater has been started");
        }

        /// <summary>
        ///  Stop the data collector
        /// </summary>
        public void Stop()
        {
            _logger?.Warn("Stopping performance updater ...");
            // The collector is stopped and awaited first, so no new chunk is enqueued once the
            // watcher is told to stop. Stop needs a prior Run, otherwise the task fields are null.
            _logUpdaterCancelationToken.Cancel();

            try
            {
                _logsDataLoaderTask.Wait();
            }
            catch (AggregateException)
            {
                // No log a try wrapped task
            }

            // Cancel first, then pulse under the lock. The watcher checks the token while holding
            // the lock right before Monitor.Wait, so it either sees the cancellation or is already
            // waiting when the pulse comes.
            _performanceUpdaterCancelationToken.Cancel();
            lock (_newLogDataQueue)
            {
                // Break the wait in watcher thread
                Monitor.PulseAll(_newLogDataQueue);
            }

            try
            {
                _performanceDataUpdaterTask.Wait();
            }
            catch (AggregateException)
            {
                // No log a try wrapped task
            }
            _logger?.Warn("Performance updater has been stopped");
        }


        /// <summary>
        /// Register the new performance collector. 
        /// The instance collects a new performance data from the performance collector and store this data in log file. 
        /// </summary>
        /// <param name="performanceCollectorCfg"></param>
        /// <param name="logProviderEndpoint"></param>
        /// <param name="logStore"></param>
        /// <param name="collectFromTimeUtc"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public void RegisterPerformanceCollector(PerformanceCounterDataCollector performanceCollectorCfg,
           IPerformanceLogEndpoint logProviderEndpoint,
           IPerformanceLog logStore,
           DateTime collectFromTimeUtc = new DateTime())
        {
            _logger?.Warn("Registering new performance update pipeline ...");

            if (performanceCollectorCfg == null)
            {
                throw new ArgumentNullException(nameof(performanceCollectorCfg), "Performance counter configuration is not specified.");
            }

            if (logProviderEndpoint == null)
            {
                throw new ArgumentNullException(nameof(logProviderEndpoint));
            }

            if (logStore == null)
            {
                throw new ArgumentNullException(nameof(logStore));
            }

            // Collection then starts at registration time. Since the pipeline waits SampleInterval
            // from CollectFromTimeUtc, its first read comes one sample interval later.
            if ( collectFromTimeUtc == default(DateTime))
            {
                // By default if no time spec for 'from' value,  the log collect may begin from current time.
                // There a some cases where the log may collected as a piece(chunk) at all.
                collectFromTimeUtc = DateTime.UtcNow;
            }

            // The pipeline reads UpdateTimeframe as milliseconds.
            var pipe = new PerformanceLogDataPipeline
            {
                LogProviderEndpoint = logProviderEndpoint,
                LogStore = logStore,
                CollectFromTimeUtc = collectFromTimeUtc,
                UpdateTimeframe = performanceCollectorCfg.SampleInterval,
                AuthToDownloadPath = _authToLogDownloadFolder,
                PerformanceCounter = performanceCollectorCfg
            };

          // The key is the endpoint name, a backslash, then the counter file name, for example
          // "host01\cpu". UnregisterDataCollector rebuilds it from its two arguments, and
          // GetNodeDataPipeLine takes the part before the first backslash as the node.
          string pipeKey = logProviderEndpoint.Name + '\\' + performanceCollectorCfg.FileName;

            // A duplicate key keeps the pipeline already registered; the new one is dropped and
            // only logged, nothing is thrown.
            if (_logDataPipelines.TryAdd(pipeKey, pipe))
            {
                _logger?.Warn($"The new performance updater pipeline [Collector Name:'{performanceCollectorCfg.Name}', Log Store UNC:'{logStore.GetUNCName() ?? "undefined"}'] has been created for endpoint [Name:'{logProviderEndpoint.Name}']");
            }
            else
            {
                _logger?.Error($"Failed to create the performance updater pipeline [Collector Name:'{performanceCollectorCfg.Name}', Log Store UNC:'{logStore.GetUNCName() ?? "undefined"}'] for endpoint [Name:'{logProviderEndpoint.Name}']");
            }
        }

        /// <summary>
        /// Unregister data collector
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="performanceCollectorName"></param>
        public void UnregisterDataCollector( string hostName, string performanceCollectorName)
        {
            string pipeKey = hostName + '\\' + performanceCollectorName;
            
            if (_logDataPipelines.TryRemove(pipeKey, out var pipe))
            {
                _logger?.Warn($"The performance updater pipeline has been removed  for [Collector Name:'{performanceCollectorName}', Log Store UNC:'{pipe.LogStore?.GetUNCName() ?? "undefined"}', Endpoint Name:'{pipe.LogProviderEndpoint?.Name}']");
            }
            else
            {
                _logger?.Warn($"Failed to remove the performance updater pipeline for [Collector Name:'{performanceCollectorName}']");
            }

            // Runs even when no pipeline was removed. The pipeline is removed first, so an
            // exception from file deletion leaves it unregistered.
            DeleteLocalLogsFiles(hostName, performanceCollectorName);
        }


        /// Stop watching data collection
        public void StopNodeWatchingData(string node)
        {
            var pipelines = GetNodeDataPipeLine(node);

            foreach (var pipeline in pipelines)
            {
                // Takes effect on the pipeline's next ReadNewDataAsync; a read already running
                // completes. GetDataPipeLine throws if a key is removed while this loop runs.
                GetDataPipeLine(pipeline).State = PerformanceLogDataPipeline.EPipelineState.Suspended;
            }
        }

        /// Start watching data collection
        public void StartNodeWatchingData(string node)
        {
            var pipelines = GetNodeDataPipeLine(node);

            foreach (var pipeline in pipelines)
            {
                GetDataPipeLine(pipeline).State = PerformanceLogDataPipeline.EPipelineState.Active;
            }
        }

        /// <summary>
        /// Background task that watch and convert incoming new log data to performance analysis structure format.
        /// </summary>
        private void DoWatchNewLogData(CancellationToken cancellationToken)
        {
            do
            {
                PerformanceLogDataChunk newLogDataChunk = null;

                lock (_newLogDataQueue)
                {                   
                    // Lock operation until monitor object with new data is pulsed
                    while (_newLogDataQueue.Count ==0)
                    {
                        // Leaves the wait loop with an empty queue. TryDequeue then fails, and the
                        // continue below jumps to the do-while condition, which ends the loop.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            _logger.Trace("Watch new log data processes was canceled.");
                            break;
                        }
                        // Monitor.Wait releases the lock until pulsed. The count is checked again
                        // because PulseAll wakes on every enqueue and on Stop.
                        Monitor.Wait(_newLogDataQueue);
                    }                  

                    if (!_newLogDataQueue.TryDequeue(out newLogDataChunk))
                    {
                        _logger.Trace("Log data is empty. Continue...");
                        continue;
                    }
                }


                // The insert runs outside the lock, so collectors can keep enqueuing meanwhile. A
                // failed insert is only logged and the chunk is not requeued.
                long cntSaved = 0;
                try
                {
                    _logger.Trace($"Do update the performance counters in storage...");
                    cntSaved = _performanceDataStore
                        .BulkInsertCounters(newLogDataChunk.HostName, newLogDataChunk.DataSetName, newLogDataChunk.LogData);
                }
                catch (Exception ex)
                {
                    _logger?.Error($"Failed to update the performance counters data [HostName:'{newLogDataChunk?.HostName ?? "undefined"}, Collector Name:'{newLogDataChunk.DataSetName}']('Error:'{ex.Message}']");
                }

                // Remove files which are older than
                DeleteOldLocalFiles();

            } while (cancellationToken.IsCancellationRequested == false);
            // Chunks still in the queue when cancellation is seen are not processed.
            _logger?.Warn("Performance log watcher task has been finished");
        }

        /// <summary>
        /// Background task that query and collect log data from the data source endpoints.
        /// </summary>
        /// <param name="cancellationToken"></param>
        private void DoCollectLogData(CancellationToken cancellationToken)
        {
            _logger.Warn("Performance log collector task has been started");

            do
            {
                // Looping for read the new log data from log servers 
                try
                {
                    _logger.Trace("Pipe Lines Count = " + _logDataPipelines?.Values?.Count());

                    // A faulted read rethrows through t.Result and faults its continuation.
                    var workerList = _logDataPipelines?.Values.Select(pipeline =>
                    pipeline.ReadNewDataAsync().ContinueWith(t => OnNewLogData((t as Task<IEnumerable<PerformanceLogDataChunk>>)?.Result))).ToArray();

                    // WaitAll waits for every task before throwing, so one failing pipeline does
                    // not keep the others' chunks from being queued this round. An empty
                    // dictionary gives an empty array and returns at once.
                    Task.WaitAll(workerList);
                }
                catch ( Exception ex)
                {
                    _logger.Error($"Failed to read logs data from pipelines(Error:'{ex.Message}')");
                }

                // Get the Update Time Frame on 'what the' if exception was occurred
                try
                {
                    // The delay follows every round, even a failed one, so the period is read time
                    // plus the interval. Cancelling the token ends the delay with an
                    // AggregateException, caught below.
                    Task.Delay ( GetNextUpdateTimeFrame(), cancellationToken).Wait();
                }
                catch (AggregateException)
                {
                    // No log a try wrapped task
                }

            } while (!cancellationToken.IsCancellationRequested);

            _logger.Warn("Performance log collector task has been finished");
        }


        /// <summary>
        /// Return the next time frame between updates log data in milliseconds.
        /// </summary>
        /// <returns></returns>
        private int GetNextUpdateTimeFrame()
        {
            return _updateTimeInSecond * 1000;
        }

        /// <summary>
        /// Return the list of 'pipe names' that are assigned for specified node.
        /// </summary>
        /// <param name="node">Node name</param>
        /// <returns>List of the pipeline names</returns>
        private IEnumerable<string> GetNodeDataPipeLine(string node)
        {
            // string.Compare here is culture-sensitive and case-sensitive, so "Host01" does not
            // match "host01". A key without a backslash is compared whole.
            return _logDataPipelines
                .Where(x => 0 == string.Compare(x.Key.Split('\\')?[0], node))
                .Select(x => x.Key);
        }

        /// <summary>
        /// Return the instance of data pipe line for specified 'pipe name'.
        /// </summary>
        /// <param name="performanceCollectorName">Name of the pipeline</param>
        /// <returns>Instance of the pipeline</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        private PerformanceLogDataPipeline GetDataPipeLine(string performanceCollectorName)
        {
            // The argument is a full pipeline key. An empty one throws ArgumentNullException.
            if (string.IsNullOrEmpty(performanceCollectorName))
            {
                throw new ArgumentNullException("performanceCollectorName");
            }

            if (!_logDataPipelines.TryGetValue(performanceCollectorName, out var data))
            {
                throw new ArgumentException("No registered performance collector '" + performanceCollectorName + "' found.");
            }

            return data;
        }


        /// <summary>
        /// Callback when the data source has been changed(new log data chunk is available for reading).
        /// </summary>
        /// <param name="newLogData"></param>
        private void OnNewLogData(IEnumerable<PerformanceLogDataChunk> newLogData)
        {
            if (newLogData == null)
            {
                _logger.Warn("New log data is 'null'");
                return;
            }

            if (newLogData.Count () == 0)
            {
                _logger.Warn("New log data is 'empty'");
                return;
            }

            _logger.Debug($"Start scheduling the new log data chunks [Count chunks:'{newLogData.Count()}']");

            foreach (var logChunk in newLogData)
            {
                ScheduleNewLogDataChunk(logChunk);
            }

            _logger.Debug("All of the log data chunks have been scheduled");
        }

        /// <summary>
        /// Schedule the new log data chunk.
        /// </summary>
        /// <param name="logData"></param>
        private void ScheduleNewLogDataChunk(PerformanceLogDataChunk logData)
        {
            lock (_newLogDataQueue)
            {
                _newLogDataQueue.Enqueue(logData);
                _logger.Debug($"Log data chunk [First time:'{logData.FirstTimeUtc.ToLongTimeString()}', Last Time:'{logData.LastTimeUtc.ToLongTimeString()}', ] has been scheduled");
                // Enqueue and pulse both happen under the lock, so the woken watcher finds a
                // non-empty queue. Continuations of several pipelines may call this at the same
                // time.
                Monitor.PulseAll(_newLogDataQueue);
            }
        }


        /// <summary>
        /// Delete local files of the performance logs
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="performanceCollectorName"></param>
        private void DeleteLocalLogsFiles(string hostName, string performanceCollectorName)
        {
            // For example, "host01" and "cpu" give "host01@cpu*#*.csv". Nothing is caught here, so
            // an IO error reaches UnregisterDataCollector's caller.
            var searchPattern = string.Format(LogFilesTemplate, hostName, performanceCollectorName);

            Directory.GetFiles(_perfLogStore.StorageRootPath, searchPattern).ToList()
                .ForEach(file => File.Delete(file));
        }

        /// <summary>
        /// Delete all (old) log files
        /// </summary>
        private void DeleteOldLocalFiles()
        {
            // Null or 0 turns the cleanup off. It runs after every chunk and checks every file in
            // the root, not only CSV files.
            if ( _deleteFileAfterDays == null || _deleteFileAfterDays == 0) { return; }

            try
            {
                var oldFilesList = Directory.GetFiles(_perfLogStore.StorageRootPath)
                    .Where (x=> new FileInfo(x).LastAccessTime < DateTime.Now.AddDays(-_deleteFileAfterDays.Value)).ToList();
                // For example, with 7, files last accessed more than 7 local days ago are deleted.
                // The first failing delete ends this pass.
                oldFilesList.ForEach(file => File.Delete(file));
            }
            catch (Exception ex)
            {
                _logger?.Error($"Failed to delete the old performance log files [Path:'{_perfLogStore.StorageRootPath}'](Error:'{ex.Message}')");
            }
        }
    }
}
