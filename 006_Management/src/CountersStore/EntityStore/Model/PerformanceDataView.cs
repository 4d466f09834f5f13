/*
 * Reads stored counter samples for one host and one collector from the performance database and
 * turns them into PerformanceCounterEntry rows. The requested full counter names are parsed,
 * mapped to stored counter templates and then to ids. Samples are fetched either as the newest
 * value per counter and instance within the last 30 minutes, or as every sample in a time range.
 * They are then filtered by the instance each name asked for. All work for a call runs on its own
 * context under the lock shared by every PerformanceDbContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using LanroLia.PerformanceManagement.Configuration.Counters;
using LanroLia.PerformanceManagement.Extensions;
using NLog;

namespace LanroLia.PerformanceManagement.CountersStore.EntityStore.Model
{
    internal class PerformanceDataView : IPerformanceDataProvider
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 30 * 60 = 1800 seconds, the 30-minute window searched when no time range is given.
        /// </summary>
        private const int TimeIntervalForLastValueSec = 30 * 60;

        #region fields

        private string _dbConnectionString;
        private string _hostName;
        private string _collectorName;

        #endregion

        #region construction

        private PerformanceDataView()
        {
        }

        /// <summary>
        /// Both names are lowercased to match the lowercase names that the registry methods store;
        /// a null name throws NullReferenceException here.
        /// </summary>
        internal PerformanceDataView(string dbConnectionString, string hostName, string collectorName)
        {
            _dbConnectionString = dbConnectionString;
            _hostName = hostName.ToLowerInvariant();
            _collectorName = collectorName.ToLowerInvariant();
        }

        #endregion

        #region public methods

        public IEnumerable<PerformanceCounterEntry> SelectPerformanceData(IEnumerable<string> counterNames,
            DateTime fromUtc = default(DateTime), DateTime toUtc = default)
        {
            // Returns null, not an empty sequence, so callers must check for null.
            if (counterNames.IsNullOrEmpty())
            {
                _logger.Warn("No counters specified for performance data selection.");
                return null;
            }

            using (var dbContext = new PerformanceDbContext(_dbConnectionString))
            {
                // AcquireLock returns a static object, so this query is serialized with every
                // other caller that takes the same lock.
                lock (dbContext.AcquireLock)
                {
                    _logger.Info($"Run performance query for host [Name:'{_hostName}']");

                    // Loading every counter and counter context makes Counters.Local searchable
                    // below. Because the context tracks these entities, it also fills the Counter
                    // and CounterContext navigations of the samples read later.
                    dbContext.Counters.Load();
                    dbContext.CounterContexts.Load();

                    // Counters are stored under their template name, so each parsed name is
                    // matched by GetTemplateFullName, and the parsed object is kept for its
                    // instance part.
                    var requestedCounters = counterNames
                        .Select(cs => PerformanceCounter.ParseFullCounterName(cs)).ToList();
                    var requestedCounterTemplates = requestedCounters
                        .Select(cs => cs.GetTemplateFullName()).ToList();
                    var performanceCountersByName =
                        dbContext.Counters.Local.Where(t => requestedCounterTemplates.Contains(t.FullName))
                            .ToList();
                    var counterIds = performanceCountersByName
                        .Select(n => n.Id).ToList();

                    IEnumerable<MdlPerformanceCounterSample> counterSamples = null;

                    // Both bounds left at default selects latest-value mode; any other combination
                    // selects range mode.
                    if (fromUtc == default(DateTime) && toUtc == default(DateTime))
                    {
                        // For example, at 12:00 UTC the window starts at 11:30 UTC.
                        var timeFrom = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(TimeIntervalForLastValueSec));

                        counterSamples = dbContext.CounterSamples.Where(s =>
                            s.Collector.Name == _collectorName &&
                            s.Host.DnsHostName == _hostName &&
                            s.TimeStampUtc >= timeFrom &&
                            counterIds.Contains(s.Counter.Id)).OrderBy(s => s.TimeStampUtc).ToList();

                        // GroupBy keeps the source order inside each group, so after the sort
                        // LastOrDefault picks the newest sample; samples at 11:40 and 11:50 for
                        // the same counter and context leave only the 11:50 one.
                        counterSamples = counterSamples
                            .GroupBy(r => new {r.CounterId, r.CounterContextId})
                            .Select(r => r.LastOrDefault());
                    }
                    else
                    {
                        // A default toUtc leaves the range open at the end; a default fromUtc with
                        // a set toUtc starts at DateTime.MinValue.
                        counterSamples = (from s in dbContext.CounterSamples
                                where s.Collector.Name == _collectorName &&
                                      s.Host.DnsHostName == _hostName &&
                                      s.TimeStampUtc >= fromUtc &&
                                      (toUtc == default || s.TimeStampUtc <= toUtc) &&
                                      (counterIds).Contains(s.Counter.Id)
                                select s).
                            OrderBy(s => s.TimeStampUtc);
                    }

                    // filter by instance of the sample's requested counter
                    var requestedInstances = requestedCounters
                        .Select(c => (CounterId: performanceCountersByName.FirstOrDefault(p => p.FullName == c.GetTemplateFullName())?.Id, Instance: c.GetInstanceObject()))
                        .ToList();
                    // A sample is kept when some request has its counter id and its instance rule
                    // matches. IsAll accepts only context ids above 2, which drops the "none" (1)
                    // and "_total" (2) rows. IsTotal accepts only id 2, and any other instance
                    // accepts every context. A request whose template was not found has a null id
                    // and matches nothing.
                    counterSamples = counterSamples.Where(t => requestedInstances.Any(r => r.CounterId == t.CounterId &&
                        (r.Instance.IsAll ? t.CounterContextId > PerformanceDbContext.DefaultPerformanceCounterContextTotalId : !r.Instance.IsTotal || t.CounterContextId == PerformanceDbContext.DefaultPerformanceCounterContextTotalId)));

                    // ToList runs the query while the lock is held and the context is still open;
                    // a deferred sequence returned unevaluated would be enumerated after the using
                    // block disposes the context.
                    var performanceData = counterSamples.Select(cs => new PerformanceCounterEntry
                    {
                        CounterId = cs.CounterId,
                        HostName = _hostName,
                        CounterName = cs.Counter?.FullName,
                        TimeStampUtc = cs.TimeStampUtc,
                        Value = cs.Value,
                        CounterInstance = cs.CounterContext?.FullName,
                        InstanceGroup1 = (cs.CounterContext)?.Part1,
                        InstanceGroup2 = (cs.CounterContext)?.Part2
                    })?.ToList();
                    _logger.Info(
                        $"Selected performance data [Rows:'{performanceData?.Count() ?? 0}'] for host [Name:'{_hostName}']");

                    return performanceData;
                }
            }
        }

        #endregion
    }
}
