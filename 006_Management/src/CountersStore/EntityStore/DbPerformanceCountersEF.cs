/*
 * Stores performance counter data in a relational database through Entity Framework Core, opening
 * a new PerformanceDbContext from the one connection string for each operation. A bulk import
 * reads a log resource in order. It checks that the host and collector were registered beforehand,
 * adds any counter and context rows not yet stored, and saves them. It then maps every sample to
 * those rows through the context's tracked entities and saves all samples in one final call.
 * Removal deletes one host's samples for one collector, then prunes collectors, counters and
 * contexts that no remaining sample references. Register, import and remove hold the context's
 * AcquireLock object; the last-update query holds a per-instance lock instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using NLog;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.CountersStore.EntityStore.Model;

namespace LanroLia.PerformanceManagement.CountersStore.EntityStore
{
    /// <summary>
    /// Implements IPerformanceCountersStorage. It keeps no context between calls, so each method
    /// disposes the context it creates, except the registry getter.
    /// </summary>
    internal class DbPerformanceCountersEF : IPerformanceCountersStorage
    {
        #region Private members definition

        private static readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Passed unchanged to every PerformanceDbContext this instance creates.
        /// </summary>
        private string _defaultConnectionString;

        /// <summary>
        /// Is used for synchronization of the last update date query
        /// </summary>
        private object _updateSync = new object();

        #endregion

        #region Public definition

        /// <summary>
        /// Default precision for decimal value.
        /// </summary>
        public const int DefaultDecimalPrecision = 4;
        /// <summary>
        /// Precision for decimal values greater than one.
        /// </summary>
        public const int DefaultDecimalPrecisionForBigData = 2;

        #endregion

        /// <summary>
        /// A null connection string is kept as is and handed to each context.
        /// </summary>
        public DbPerformanceCountersEF(string connectionString = null)
        {
            _defaultConnectionString = connectionString;
        }

        public IPerformanceDataProvider GetPerformanceDataProvider(string hostName, string collectorName)
        {
            // The returned view gets the connection string and names and does no database work
            // here.
            return new PerformanceDataView(_defaultConnectionString, hostName, collectorName);
        }

        public void RegisterPerformanceCollector(string hostName, DataCollectorSet collectorSet)
        {
            using var context = new PerformanceDbContext(_defaultConnectionString);
            // Both registrations run under the same lock object, so other writers that use
            // AcquireLock cannot interleave with them.
            lock (context.AcquireLock)
            {
                context.RegisterHost(hostName, null);
                context.RegisterPerformanceCollector(collectorSet.Name);
            }
        }

        /// <summary>
        /// Returns the number of samples handed to the context, or 0 if the final save fails.
        /// Throws ArgumentException when the host or collector was not registered.
        /// </summary>
        public long BulkInsertCounters(string hostName, string performanceCollectorName, PerformanceManagement.LogsManagement.IPerformanceLogResourceReader data)
        {
            _logger.Info($"Start bulk update the performance data for [Host:'{hostName}', Collector:'{performanceCollectorName}']");
            data.Open();
            long recordsCount = 0;
            using (var dbCtx = new PerformanceDbContext(_defaultConnectionString))
            {
                lock (dbCtx.AcquireLock)
                {
                    // Get host and collector info
                    var host = dbCtx.Hosts.AsNoTracking().SingleOrDefault(h => h.DnsHostName == (hostName.ToLowerInvariant()));
                    // The lookup matches only the lower-cased host name, so hosts must be stored
                    // lower-cased to be found; SingleOrDefault also throws if two rows match.
                    if (host == null)
                        throw new ArgumentException($"No registered host [Name:'{hostName}'] found.");
                    var collector = dbCtx.Collectors.AsNoTracking().SingleOrDefault(c => c.Name == (performanceCollectorName.ToLowerInvariant()));
                    if (collector == null)
                        throw new ArgumentException($"No registered collector [Name:'{performanceCollectorName}'] found.");

                    // Get counters and counter instances
                    var counters = data.GetCountersInfo().Select(t => t.Counter);
                    // Empty and null instances are left out because such samples are mapped to the
                    // "_total" context further down. For example, instances "a", "a" and "" give
                    // the one name "a".
                    var contextsByCounter = counters.Select(c => c.Instance).Where(i => i != null && i != "").Distinct();
                    // Several instances of one counter share its template name, so they map to a
                    // single Counters row.
                    var countersByName = counters.Select(c => c.GetTemplateFullName()).Distinct();

                    // Update new counters, counter instances data in DB
                    dbCtx.Set<MdlPerformanceCounterInfo>()
                        .AddRange(countersByName.Where(cn => dbCtx.Counters.FirstOrDefault(t => t.FullName == cn) == null)
                        .Select(ncn => MdlPerformanceCounterInfo.Create(ncn)).ToArray());

                    // The FirstOrDefault probes are tracking queries run lazily while ToArray
                    // enumerates. Every existing row they find is therefore loaded into the
                    // context, next to the newly added ones. The sample loop depends on this to
                    // find rows in Local without querying.
                    dbCtx.Set<MdlPerformanceCounterContext>()
                        .AddRange(contextsByCounter.Where(cn => dbCtx.CounterContexts.FirstOrDefault(t => t.FullName == cn) == null).Select(ncn => MdlPerformanceCounterContext.Create(ncn)).ToArray());

                    // Saves new counter and context rows first. Counter ids are hashed
                    // client-side, but context ids come from the identity column and are only
                    // known after this save.
                    dbCtx.SaveChanges();

                    // Save counter samples in DB
                    while (data.ReadNext() != null)
                    {
                        var perfData = data.Current;
                        // The lookup searches only entities already tracked by this context, which
                        // the steps above filled with every counter named in the data.
                        var localCounterData = dbCtx.Counters.Local.FirstOrDefault(cnt=>cnt.FullName==perfData.CounterInstance.GetTemplateFullName());
                        if (localCounterData == null)
                        {
                            _logger.Debug($"Failed to register data for counter [Name:'{perfData.CounterInstance.GetFullInstanceName(null)}'], no registered counter info found in DB. Performance data will be ignored.");
                            continue;
                        }
                        
                        MdlPerformanceCounterContext localCounterContextData;
                        if (String.IsNullOrEmpty(perfData.CounterInstance.Instance))
                        {
                            // A sample without an instance goes to the context named "_total",
                            // read from the database rather than from the local cache.
                            localCounterContextData = dbCtx.CounterContexts.Where(x=>x.FullName == "_total").FirstOrDefault();
                        }
                        else
                        {
                            // Local only holds the contexts tracked by the probes and inserts
                            // above, so an instance missing there is skipped below.
                            localCounterContextData = dbCtx.CounterContexts.Local.FirstOrDefault(cnt => cnt.FullName == perfData.CounterInstance.Instance);
                        }
                        if (localCounterContextData == null)
                        {
                            _logger.Debug($"Failed to register data for counter [Name:'{perfData.CounterInstance.GetFullInstanceName(null)}'], no registered counter context found in DB. Performance data will be ignored.");
                            continue;
                        }

                        try
                        {
                            // Values above 1 keep 2 decimals and others keep 4. For example,
                            // 12.3456 becomes 12.35 and 0.123456 becomes 0.1235. Math.Round rounds
                            // midpoints to even by default.
                            dbCtx.CounterSamples.Add(new MdlPerformanceCounterSample() { 
                                TimeStampUtc = perfData.TimeStampUtc,
                                Value = perfData.PerformanceSample > 1 ? Math.Round(perfData.PerformanceSample, DefaultDecimalPrecisionForBigData) : Math.Round(perfData.PerformanceSample, DefaultDecimalPrecision),
                                HostId = host.Id,
                                CollectorId = collector.Id,
                                CounterId = localCounterData.Id,
                                CounterContextId = localCounterContextData.Id
                            });
                        }
                        catch (Exception ex)
                        {
                            _logger.Error($"Failed to register the new counter sample for [Host:'{host.DnsHostName}', Collector:'{collector.Name}', CounterId:'{localCounterData.Id}', ContextId:'{localCounterContextData.Id}', TimeStamp:'{perfData.TimeStampUtc}']. Error ('{ex.Message??""}')");
                        }                        
                        recordsCount++;
                    };                    
                    // Every sample is written in this single SaveChanges, so a failure here
                    // persists none of them. That is why the count is reset to 0.
                    try { dbCtx.SaveChanges(); }
                    catch (Exception ex)
                    { 
                        _logger.Error($"Failed to save new counter samples for [Host:'{host.DnsHostName}', Collector:'{collector.Name}'] to DB. Error ('{ex.Message ?? ""}')"); 
                        recordsCount = 0;
                    }
                }
            }
            data.Close();

            _logger.Info($"End bulk update the performance data for [Host:'{hostName}', Collector:'{performanceCollectorName}']. Inserted: {recordsCount}");
            return recordsCount;
        }

        public void RemoveHostCounters(string hostName, string performanceCollectorName)
        {
            #region Parameters check

            // Empty arguments only log a warning and return without touching the database.
            if (String.IsNullOrEmpty(hostName))
            {
                             _logger.Warn("Parameter hostName is empty");
                return;
            }

            if (String.IsNullOrEmpty(performanceCollectorName))
            {
                _logger.Warn("Parameter performanceCollectorName is empty");
                return;
            }
            #endregion

            _logger.Info($"Deleting node counters [Name:'{hostName}']");
            using (var dbCtx = new PerformanceDbContext(_defaultConnectionString))
            {

                try
                {
                    lock (dbCtx.AcquireLock)
                    {
                        // The host match lower-cases both the stored column and the argument. The
                        // collector match lower-cases only the argument.
                        var host = dbCtx.Hosts.AsNoTracking().FirstOrDefault(x => x.DnsHostName.ToLower() == (hostName.ToLowerInvariant()));
                        var collector = dbCtx.Collectors.AsNoTracking().FirstOrDefault(c => c.Name == (performanceCollectorName.ToLowerInvariant()));
                        if(host==null)
                        {
                            _logger.Warn($"Host [Name:'{hostName}'] not found");
                            // Returning inside the lock and using block still releases the lock
                            // and disposes the context.
                            return;
                        }

                        if(collector==null)
                        {
                            _logger.Warn($"Collector [Name:'{performanceCollectorName}'] not found");
                            return;
                        }

                        _logger.Info("Deleting counter samples");
                        // ExecuteSqlRaw turns the {0} and {1} placeholders into database
                        // parameters. The delete runs immediately, before the SaveChanges calls.
                        dbCtx.Database.ExecuteSqlRaw("delete from CounterSamples Where HostId = {0} and CollectorId = {1}", host.Id, collector.Id);
                        dbCtx.SaveChanges();
                        _logger.Info("Deleted counter samples");

                        // collectorIds stays a query, so the removal below is translated into a
                        // single SQL filter. It removes every collector with no samples left, for
                        // any host.
                        var collectorIds = dbCtx.CounterSamples.AsNoTracking().Select(x=>x.CollectorId).Distinct();
                        dbCtx.Collectors.RemoveRange(dbCtx.Collectors.Where(x => !collectorIds.Contains(x.Id)));
                        _logger.Info("Deleted unused collectors");

                        var counterIds = dbCtx.CounterSamples.AsNoTracking().Select(x=>x.CounterId).Distinct();
                        dbCtx.Counters.RemoveRange(dbCtx.Counters.Where(x => !counterIds.Contains(x.Id)));
                        _logger.Info("Deleted unused counter");

                        var counterContextId = dbCtx.CounterSamples.AsNoTracking().Select(x => x.CounterContextId).Distinct();
                        // Contexts with no samples are pruned, except the default None and Total
                        // contexts, which are always kept.
                        dbCtx.CounterContexts.RemoveRange(dbCtx.CounterContexts.Where(x => !counterContextId.Contains(x.Id) && !GetDefaultCounterContextIds().Contains(x.Id)));
                        _logger.Info("Deleted unused counter contexts");

                        // The host was read without tracking; Remove attaches it by key and marks
                        // it for deletion.
                        dbCtx.Hosts.Remove(host);

                        // All pending removals, including the host, are committed together here.
                        dbCtx.SaveChanges();
                    }

                }
                catch(Exception ex)
                {
                    _logger.Error("RemoveHostCounters error " + ex.Message);
                    // The error is logged and rethrown, so callers still see the failure.
                    throw;
                }

            }

            _logger.Info($"Deleted node counters [Name:'{hostName}']");
        }

        public void Connect()
        {

        }

        public void Disconnect()
        {

        }

        public IPerformanceCountersRegistry GetPerformanceCountersRegistry()
        {
            // The returned context is not disposed here; the caller owns it.
            return new PerformanceDbContext(_defaultConnectionString);
        }

        public DateTime GetLastUpdateDate(string hostName, string performanceCollectorName)
        {
            // Serializes concurrent last-update queries on this instance.
            lock (_updateSync)
            {
                using var dbCtx = new PerformanceDbContext(_defaultConnectionString);
                // Only the host name is lower-cased; the collector name is compared exactly as
                // passed.
                var lastSample = dbCtx.CounterSamples.Where(s => s.Collector.Name == performanceCollectorName && s.Host.DnsHostName == (hostName.ToLowerInvariant())).OrderByDescending(s => s.TimeStampUtc).FirstOrDefault();
                // With no matching sample, the current UTC time is returned rather than a minimum
                // date.
                return lastSample?.TimeStampUtc ?? DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Ids of the built-in contexts that the cleanup in RemoveHostCounters must not delete.
        /// </summary>
        private List<int> GetDefaultCounterContextIds()
        {
            return new List<int>() { PerformanceDbContext.DefaultPerformanceCounterContextNoneId, PerformanceDbContext.DefaultPerformanceCounterContextTotalId };
        }
    }
}
