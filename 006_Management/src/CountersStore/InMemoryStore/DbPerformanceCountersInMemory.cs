using NLog;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.LogsManagement;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace LanroLia.PerformanceManagement.CountersStore.InMemoryStore
{
    /// <summary>
    /// Implementation of the performance counters in-memory storage.
    /// The only one table wit the performance counter data entries is used.
    /// The table rows contain object data providing a foreign-key reference to
    /// the counter name table, which contains the performance counter name and a Unique Id.
    /// </summary>
    public class DbPerformanceCountersInMemory : IPerformanceCountersStorage
    {
        /// <summary>
        /// Used only as the dictionary's initial capacity. More hosts than this are still accepted.
        /// </summary>
        private const int MaxServersSupported = 16;
        /// <summary>
        /// Keys are lower-case host names, so every lookup lower-cases the host first.
        /// </summary>
        Dictionary<string, TbHostPerformanceCollectors> _performanceDataStores;
        TbPerformanceCountersInfo _performanceCountersInfo;
        PerformanceDbContext _dbContext;

        public DbPerformanceCountersInMemory()
        {
            _performanceDataStores = new Dictionary<string, TbHostPerformanceCollectors>(MaxServersSupported);
            // The context gets this before _performanceCountersInfo is set. That works because
            // CountersInfo reads the field only when a sample is inserted, not at construction.
            _dbContext = new PerformanceDbContext(this);
            _performanceCountersInfo = new TbPerformanceCountersInfo(_dbContext);
        }

        #region IPerformanceCountersStorage  implementation

        public virtual void Connect()
        {
            // At the connect time, loads past data 
            LoadData();
        }

        public virtual void Disconnect()
        {
            // At the disconnect time, flushes data to a file (if any)
            FlushData();
        }

        public void RegisterPerformanceCollector(string hostName, DataCollectorSet collectorSet)
        {
            // A null host name stays null here, and TryGetValue then throws ArgumentNullException.
            var lowerCaseHostName = hostName?.ToLowerInvariant();
            if (!_performanceDataStores.TryGetValue(lowerCaseHostName, out TbHostPerformanceCollectors statistics))
            {
                statistics = new TbHostPerformanceCollectors(lowerCaseHostName, _dbContext);
                if (!_performanceDataStores.TryAdd(lowerCaseHostName, statistics))
                {
                    throw new InvalidOperationException($"failed to register performance data [Host  :'{lowerCaseHostName}']");
                }
            }
            // A collector already registered for the host is kept, along with its samples.
            statistics?.RegisterPerformanceCollector(collectorSet.Name);
        }

        public IPerformanceDataProvider GetPerformanceDataProvider(string hostName, string performanceCollectorName)
        {
            // Returns null for an unknown host. GetLog also returns null for an unknown collector.
            if (!_performanceDataStores.TryGetValue(hostName.ToLowerInvariant(), out TbHostPerformanceCollectors statistics))
            {
                return null;
            }
            return statistics.GetLog(performanceCollectorName);
        }

        public long BulkInsertCounters(string hostName, string performanceCollectorName, IPerformanceLogResourceReader data)
        {
            // For an unknown host or collector, data is never opened and 0 is returned.
            var collectorLog = _performanceDataStores.GetValueOrDefault(hostName.ToLowerInvariant())?.GetLog(performanceCollectorName);
            if (collectorLog == null)
            {
                return 0;
            }

            data.Open();
            long entriesAdded = 0;

            while (data.ReadNext() != null)
            {
                var logEntry = data.Current;
                // Registers the name the first time it is seen, so the id exists before any lookup
                // by id or by name.
                var counterId = _dbContext.CountersInfo.RegisterCounter(logEntry.CounterName);
                // AddCounterData always returns true, so entriesAdded equals the number of rows
                // read.
                if (collectorLog.AddCounterData(logEntry.TimeStampUtc, counterId, logEntry.PerformanceSample))
                {
                    entriesAdded++;
                }
            }
            data.Close();

            return entriesAdded;
        }

        public void RemoveHostCounters(string hostName, string performanceCollectorName)
        {
            if (string.IsNullOrEmpty(hostName))
            {
                _logger.Warn($"Parameter hostName is empty");
                return;
            }
            // Drops the whole host with all its collectors. performanceCollectorName is not used.
            _performanceDataStores.Remove(hostName.ToLowerInvariant());
        }

        #endregion // IPerformanceCountersStorage  implementation

        public IPerformanceCountersRegistry GetPerformanceCountersRegistry()
        {
            return _performanceCountersInfo;
        }
        public DateTime GetLastUpdateDate(string hostName, string performanceCollectorName)
        {
            // Logman uses this value as the collect-from time of a newly bound collector.
            return DateTime.UtcNow;
        }
        #region Private members

        internal TbPerformanceCountersInfo GetCountersInfo => _performanceCountersInfo;

        /// <summary>
        /// Loads past performance data if it's available.
        /// </summary>
        private void LoadData()
        {
        }

        /// <summary>
        /// Flushes data to a file.
        /// </summary>
        private void FlushData()
        {
        }
        #endregion private members

        private static readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();
    }


    #region Emulation of the DbContext class for the performance counter data in memory

    /// <summary>
    /// DbContext for datbase with the performance counter data stored in memory.
    /// It has no real operations to access the data except provide access to objects.
    /// </summary>
    /// <remarks>
    /// Used only for emulation of a database in memory, as the collection of .NET Framework Core.
    /// </remarks>
    class PerformanceDbContext
    {
        DbPerformanceCountersInMemory _dbInstance;

        public PerformanceDbContext(DbPerformanceCountersInMemory dbInstance)
        {
            _dbInstance = dbInstance;
        }

        /// <summary>
        /// Reaches the counter table through the store, so all tables share one id registry.
        /// </summary>
        public TbPerformanceCountersInfo CountersInfo => _dbInstance?.GetCountersInfo;
    }

    class TbCollectorPerformanceCounters: IPerformanceDataProvider
    {
        /// <summary>
        /// A predefined limit of the FiFo that holds the maximum performance data amount
        /// </summary>
        const int MaxCountersNumber = 100000;

        private readonly string _name;
        private readonly string _hostName;
        private PerformanceDbContext _dbContext;
        /// <summary>
        /// BlockingCollection defaults to a ConcurrentQueue, so this is a FIFO and Take removes the
        /// oldest entry.
        /// </summary>
        private BlockingCollection<PerformanceCounterEntry> _performanceData; 

        public TbCollectorPerformanceCounters(string collectorSetName, string hostName, PerformanceDbContext dbContext)
        {
            _name = collectorSetName;
            _hostName = hostName;
            _dbContext = dbContext;
            // The capacity is shared by all counters of this collector, not per counter. For
            // example, 100 counters sampled every second fill it in 1000 seconds, about 17
            // minutes.
            _performanceData = new BlockingCollection<PerformanceCounterEntry>(MaxCountersNumber);
        }

        /// <summary>
        /// Stores new one performance counter data
        /// </summary>
        public bool AddCounterData(DateTime timeUtc, int counterKey, double value)
        {
            // Create a performance data item to add to the database
            PerformanceCounterEntry newData = new PerformanceCounterEntry()
            {
                CounterId = counterKey,
                Value = value,
                TimeStampUtc = timeUtc,
                HostName = _hostName
            };
            return TryAddLogEntry(newData);
        }

        public IEnumerable<PerformanceCounterEntry> SelectPerformanceData(IEnumerable<string> counterNames, DateTime fromUtc = default, DateTime toUtc = default)
        {
            // Names become ids through the same GetHashCode that RegisterCounter uses, so names
            // must match the registered ones exactly, case included.
            IEnumerable<PerformanceCounterEntry> performanceData = null;

            // Convert a counter name to a counter it
            // The list of names could be big
            List<int> counterIds = counterNames?
                .Select(name => name.GetHashCode())
                .ToList() ?? new List<int>();

            // When both bounds are default, this returns the latest sample of each requested
            // counter, ordered by time. A null or empty name list yields nothing in this branch.
            // The result is lazy and is read from the collection on enumeration.
            if (fromUtc == default && toUtc == default)
            {
                // Get last available performance data of specified counters
                return _performanceData
                    .GroupBy(r1 => r1.CounterId)
                    .Where(r2 => counterIds.Contains(r2.Key))
                    .Select(grp => grp.OrderByDescending(perf => perf.TimeStampUtc))
                    .Select(grp2 => grp2.First())
                    .OrderBy(it => it.TimeStampUtc);
            }

            // Get raw performance data between fromUtc and toUtc
            // If counterNames is empty or null - get data for all counters.
            // If fromUtc is empty - get all data
            // If toUtc is empty - get data till now
            if (counterNames == null || counterNames.Count() <= 0)
            {
                // A default fromUtc sets no lower bound, since every timestamp is at least
                // DateTime.MinValue. A default toUtc sets no upper bound. For example, fromUtc
                // 10:00 with a default toUtc gives every sample from 10:00 on.
                performanceData = _performanceData.Where(cnt => cnt.TimeStampUtc >= fromUtc && (toUtc == default || cnt.TimeStampUtc <= toUtc));
            }
            else
            {
                performanceData = _performanceData.Where(cnt => counterIds.Contains(cnt.CounterId) && cnt.TimeStampUtc >= fromUtc && (toUtc == default || cnt.TimeStampUtc <= toUtc));
            }
            // Copied to a list, so inserts made afterwards do not change the result.
            return performanceData.OrderBy(c => c.TimeStampUtc).ToList();
        }

        #region Private members

        private bool TryAddLogEntry(PerformanceCounterEntry logEntry)
        {
            // Taking the oldest entry first stops Add from blocking once the bounded collection
            // holds MaxCountersNumber entries.
            if (_performanceData.Count == MaxCountersNumber)
            {
                // Remove the oldest record to free the place
                _performanceData.Take();
            }

            _performanceData.Add(logEntry);
            // Always true: a full log drops its oldest sample instead of rejecting the new one.
            return true;
        }

        #endregion Private members
    }

    /// <summary>
    /// The class aggregates performance data items by host names. 
    /// Every of such item is a collection of performance counter sets.
    /// </summary>
    class TbHostPerformanceCollectors
    {
        /// <summary>
        /// Collector names are compared case-sensitively, unlike host names.
        /// </summary>
        Dictionary<string, TbCollectorPerformanceCounters> _perfDataLogs;
        private readonly string _hostName;
        PerformanceDbContext _dbContext;

        public TbHostPerformanceCollectors(string hostName, PerformanceDbContext dbContext)
        {
            _hostName = hostName;
            _perfDataLogs = new Dictionary<string, TbCollectorPerformanceCounters>();
            _dbContext = dbContext;
        }

        public string HostName => _hostName;

        public TbCollectorPerformanceCounters GetLog(string performanceCollectorName)
        {
            // A null collector name makes TryGetValue throw ArgumentNullException.
            if (!_perfDataLogs.TryGetValue(performanceCollectorName, out TbCollectorPerformanceCounters perfDataLogStatistics))
            {
                return  null;
            }
            return perfDataLogStatistics;
        }

        public bool IsCollectorRegistered(string collectorSetName)
        {
            return _perfDataLogs.ContainsKey(collectorSetName);
        }
        public void RegisterPerformanceCollector(string collectorSetName)
        {
            // Null and empty names both throw ArgumentNullException.
            if (string.IsNullOrEmpty(collectorSetName))
            {
                throw new ArgumentNullException(nameof(collectorSetName));
            }

            // Registering again does nothing, so the existing samples are kept.
            if (_perfDataLogs.ContainsKey(collectorSetName))
            {
                return;
            }

            _perfDataLogs.Add(collectorSetName, new TbCollectorPerformanceCounters(collectorSetName, _hostName, _dbContext));
        }
    }


    /// <summary>
    /// Keeps performance counters as a list of counter system names with their unique integer identifiers.
    /// </summary>
    /// <remarks> Used as a storage for of the database with the performance counter data in memory. </remarks>
    class TbPerformanceCountersInfo : IPerformanceCountersRegistry
    {
        private const int UndefinedId = 0;
        /// <summary>
        /// Ids are string hash codes, which vary between process runs, so an id is only meaningful
        /// within this run.
        /// </summary>
        Dictionary<int, string> _countersKeyToSystemName;
        private PerformanceDbContext _dbContext;

        public TbPerformanceCountersInfo(PerformanceDbContext dbContext)
        {
            _countersKeyToSystemName = new Dictionary<int, string>();
            _dbContext = dbContext;
        }

        public string GetPerformanceCounterName(int counterId)
        {
            return GetCounterName(counterId);
        }

        /// <summary>
        /// Registers counter with the specified name by adding it to the counter table and generating the counter id,
        /// if the counter name hasn't yet got the counter id.
        /// </summary>
        /// <param name="counterSystemName">The counter system name to register.</param>
        /// <returns>A generated instance of the counter id.</returns>
        public int RegisterCounter(string counterSystemName)
        {
            // For a name already registered, TryAdd leaves the table unchanged and the lookup
            // returns the existing id. If a different name already holds the same hash, the add is
            // skipped and First throws InvalidOperationException. The lookup scans every
            // registered counter.
            _countersKeyToSystemName.TryAdd(GenerateCounterId(counterSystemName), counterSystemName);
            return _countersKeyToSystemName.First(it => it.Value == counterSystemName).Key;
        }

        /// <summary>
        /// Gets the counter id for specified [counter name].
        /// </summary>
        /// <param name="counterSystemName">The counter system name to search for.</param>
        /// <returns>A counter id bound to the counter name [counterSystemName].</returns>
        /// <exception cref="InvalidOperationException">Thrown if the counter name hasn't yet got the counter id.</exception>
        public int GetCounterId(string counterSystemName)
        {
            // This check and the lookup each scan every registered name.
            if (!_countersKeyToSystemName.ContainsValue(counterSystemName))
            {
                throw new InvalidOperationException("No counter [Name:'" + counterSystemName + "'] found.");
            }
            return _countersKeyToSystemName.First(it => it.Value == counterSystemName).Key;
        }

        /// <summary>
        /// Gets the counter name for the specified [counterKey].
        /// </summary>
        /// <param name="counterId">The counter id to search for.</param>
        /// <returns>A counter name bound to the counter id [counterId].</returns>
        /// <exception cref="KeyNotFoundException">Thrown if no counter is registered with the counter id.</exception>
        public string GetCounterName(int counterId)
        {
            // Throws KeyNotFoundException for an id that was never registered.
            return _countersKeyToSystemName[counterId];
        }

        /// <summary>
        /// Generates a counter id from the counter name hash.
        /// </summary>
        /// <param name="counterName">The counter name (any state) to generate the id.</param>
        /// <returns>Counter id of the specified counter name.</returns>
        private int GenerateCounterId(string counterName)
        {
            return counterName.GetHashCode();
        }
    }
    #endregion // Emulation of the DbContext class for the perfomance counter data in memory 
}
