/*
 * Reads metrics from a performance client and picks which store table to read for each query. The
 * constructor loads table descriptions from config and sorts them by TTL, then by interval. For a
 * concrete PerformanceClient it also creates secondary indexes on each table. GetMetrics picks the
 * shortest-TTL table covering the requested span and rejects sampling steps finer than that
 * table's interval. It then forwards a time-range query to the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using LanroLia.Performance.Client;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement;
using LanroLia.Utils.Extensions;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Utils
{
    internal sealed class AerospikeMetricStore : IMetricStore
    {
        public AerospikeMetricStore(IPerformanceClient perfClient, IConfigurationRoot config)
        {
            if (perfClient == null)
                throw new ArgumentNullException(nameof(perfClient));

            _perfClient = perfClient;

            var tables = config.GetObject<List<TableInfo>>("PerformanceDataProviderPlugin:MetricStore:Tables");

            // Orders tables by ascending Ttl and breaks ties by ascending Interval. GetMetrics
            // depends on this order when it takes the first match.
            int comparison(TableInfo a, TableInfo b)
            {
                return a.Ttl != b.Ttl ? a.Ttl.CompareTo(b.Ttl) : a.Interval.CompareTo(b.Interval);
            }

            tables.Sort(comparison);

            // Index creation is only possible on the concrete client type, so other
            // IPerformanceClient implementations skip it.
            if (perfClient is PerformanceClient performanceClient)
            {
                tables.ForEach(i => performanceClient.CreateSecondaryIndexes(i.Name));
            }

            _tables = tables;
        }
        
        public IEnumerable<T> GetMetrics<T>(MetricStoreQuery query) where T : DtoMetricBase
        {
            // The span is compared directly with Ttl, so timestamps and Ttl must share one unit.
            var timeDiff = query.TimestampTo - query.TimestampFrom;
            // Example: tables with Ttl 3600 and 86400 and a span of 7200 select the 86400 one. A
            // span longer than every Ttl falls back to the last table, the one with the largest
            // Ttl. An empty list makes Last throw.
            var table = _tables.FirstOrDefault(i => i.Ttl >= timeDiff);
            if (table == null)
                table = _tables.Last();

            var lastSamplingRateInSeconds = GetSamplingStepInSeconds(query.SamplingRange, query.SamplingFactor);
            // Ticking skips this check. Otherwise, a table with a 60 second interval and a step of
            // Seconds×30 (30 s) throws, while Minutes×5 (300 s) passes.
            if (query.SamplingRange != EDataSamplingRange.Ticking && (table.Interval > lastSamplingRateInSeconds))
            {
                throw new ArgumentException("Sampling range or/and sampling factor is invalid. Upsampling not supported.");
            }

            var metricsQuery = new GetMetricsQuery(table.Name, query.TimestampFrom, query.TimestampTo);
            return _perfClient.GetMetrics<T>(metricsQuery);
        }
        
        /// <summary>
        /// Converts a range and factor to seconds, treating a month as 30 days. Ranges not listed,
        /// such as Ticking, give 0.
        /// </summary>
        private static int GetSamplingStepInSeconds(EDataSamplingRange samplingRange, int samplingFactor)
        {
            switch (samplingRange)
            {
                case EDataSamplingRange.Minutes:
                    return samplingFactor * 60;
                case EDataSamplingRange.Hours:
                    return samplingFactor * 3600;
                case EDataSamplingRange.Days:
                    return samplingFactor * 3600 * 24;
                case EDataSamplingRange.Months:
                    return samplingFactor * 3600 * 24 * 30;
                case EDataSamplingRange.Seconds:
                    return samplingFactor;
            }
            
            return 0;
        }

        private sealed class TableInfo
        {
            public string Name { get; set; }
            public int Interval { get; set; }
            public int Ttl { get; set; }

            public override string ToString()
            {
                return $"{Name}: {Interval}, {Ttl}";
            }
        }

        private readonly List<TableInfo> _tables;
        private readonly IPerformanceClient _perfClient;
    }
}
