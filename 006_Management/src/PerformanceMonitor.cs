/*
 * Serves performance samples for one host from an IPerformanceDataProvider, limited to a list of
 * counter names fixed at construction. NextSamples reads incrementally, keeping a UTC cursor that
 * starts at DateTime.MinValue and moves past the latest returned timestamp after each non-empty
 * result. The GetSamples overloads and GetLastSamples share DoGetSamples. DoGetSamples validates
 * the request, intersects the requested names with the monitored list and passes the time bounds
 * through to the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.Configuration.Counters;
using LanroLia.PerformanceManagement.CountersStore;
using NLog;

namespace LanroLia.PerformanceManagement
{
    public class PerformanceMonitor
    {
        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Seconds added to the newest returned timestamp when NextSamples moves its cursor.
        /// </summary>
        private double _nextDateTickInSec = 10;

        private IPerformanceDataProvider _performanceData;

        private DateTime _fromTimeUtc;

        private List<string> _monitorCounters;

        private string _hostName;

        #region Constructor
        internal PerformanceMonitor(string hostName,
            IPerformanceDataProvider performanceData,
            IEnumerable<string> monitorCounters = null)
        {
            _performanceData = performanceData;
            _monitorCounters = new List<string>(monitorCounters ?? Enumerable.Empty<string>());
            _hostName = hostName;
        }
        #endregion



        internal IPerformanceDataProvider DataProvider => _performanceData;

        

        public IEnumerable<PerformanceCounterEntry> NextSamples()
        {
            var counters = _performanceData.SelectPerformanceData(_monitorCounters, _fromTimeUtc);

            if( counters != null && counters.Count() > 0 )
            {
                // Example: a latest timestamp of 12:00:05 makes the next call start at 12:00:15. A
                // null or empty result leaves the cursor unchanged, so the next call retries the
                // same start.
                _fromTimeUtc = counters.Max(perf => perf.TimeStampUtc).AddSeconds(_nextDateTickInSec);
            }

            return counters;
        }


        /// <summary>
        /// Returns all last hitted data counters.
        /// </summary>
        public IEnumerable<PerformanceCounterEntry> GetSamples(DateTime fromUtc = default, DateTime toUtc = default)
        {
            return DoGetSamples(null, fromUtc, toUtc);
        }

        public IEnumerable<PerformanceCounterEntry> GetSamples(IEnumerable<string> counterNames, DateTime fromUtc = default, DateTime toUtc = default)
        {
            return DoGetSamples(counterNames, fromUtc, toUtc);
        }

        /// <summary>
        /// Passes default for both bounds, leaving the time range to the provider.
        /// </summary>
        public IEnumerable<PerformanceCounterEntry> GetLastSamples(IEnumerable<string> counterNames)
        {
            return GetSamples(counterNames);
        }

        private IEnumerable<string> GetFullHostCounterName(IEnumerable<string> counterNames)
        {
            return counterNames.Select(t => PerformanceCounter.ParseFullCounterName(t).GetFullInstanceName(_hostName));
        }

        private IEnumerable<PerformanceCounterEntry> DoGetSamples(IEnumerable<string> counterNames, DateTime fromUtc, DateTime toUtc)
        {
            // default marks an unset bound, so the order check runs only when both bounds are
            // given; equal bounds are allowed.
            if( toUtc != default && fromUtc != default && toUtc < fromUtc )
            {
                throw new  ArgumentException($"Failed to get performance samples. Invalid time range specified! [From:'{fromUtc}', To:'{toUtc}']");
            }

            if( counterNames != null && counterNames.Count() == 0 )
            {
                throw new ArgumentException($"Failed to get performance samples. No counters passed.");
            }

            IEnumerable<string> counterNamesList;
            if( counterNames == null )
            {
                counterNamesList = _monitorCounters;
            }
            else
            {
                // Requested names are lowercased before an exact match against the monitored list,
                // so only lowercase monitored names can match, and unmonitored names are dropped
                // without error.
                counterNamesList = counterNames.Select(r => r.ToLowerInvariant()).Where(t => _monitorCounters.Contains(t));
            }

            // A null request means every monitored counter, so an empty monitored list also throws
            // here.
            if( counterNamesList.Count() == 0 )
            {
                throw new ArgumentException($"Failed to get performance samples. Specified counter names [Name:'{string.Join(',', counterNames ?? _monitorCounters)}'] not supported on host [Name:'{_hostName}'].");
            }

            return DataProvider.SelectPerformanceData(counterNamesList, fromUtc, toUtc);
        }
    }
}
