using System;
using System.Collections.Generic;
using System.Linq;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.DTO;
using LanroLia.PerformanceManagement.ResourceMonitor;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Utils;
using LanroLia.Utils;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors
{
    /// <summary>
    /// Base of the resource group monitors: reads the group's counters from the metric store, samples and groups them.
    /// </summary>
    public abstract class ResourceMonitorBase
    {
        /// <summary>
        /// Context of the counters' data (and name of the memory's total counter).
        /// </summary>
        public const string DataHeaderContextTotal = "total";

        /// <summary>
        /// Stands for an open end, "up to the last record"; GetMetrics compares against it so that
        /// sampling ends at the newest sample.
        /// </summary>
        private static readonly long LastUnixTimeSeconds = DateTimeOffset.MaxValue.ToUnixTimeSeconds();

        private readonly IMetricStore _metricStore;
        private CounterBase[] _counters = Array.Empty<CounterBase>();

        protected ResourceMonitorBase(IMetricStore metricStore)
        {
            _metricStore = metricStore ?? throw new ArgumentNullException(nameof(metricStore));
        }

        /// <summary>
        /// Values of the query's counters in its time range (unix seconds; none or "last" = up to the last record):
        /// a series per host for host usage, one series of all hosts for overall usage.
        /// </summary>
        public IEnumerable<PerformanceCounterEntry> Query(DtoPerformanceDataQuery query)
        {
            if (!ResourceMonitor.TryParseSamplingRange(query.SamplingRange, out var samplingRange))
                throw new ArgumentException($"Invalid sampling range [Value:'{query.SamplingRange}'] passed.");

            // A null ResourceName gives false, and all hosts are merged into one series.
            var groupByHost = query.ResourceName?.StartsWith("host", StringComparison.OrdinalIgnoreCase) == true;
            return GetMetrics(query.FromTimeUtc ?? 0, query.ToTimeUtc ?? LastUnixTimeSeconds, samplingRange,
                              query.SamplingFactor, groupByHost, query.CounterNames);
        }

        /// <summary>
        /// The registered counters of the given names, or all of them when no name is given.
        /// </summary>
        public CounterBase[] GetCounters(string[] counterNames = null)
        {
            // Names match case-sensitively.
            return counterNames == null || counterNames.Length == 0
                ? _counters
                : _counters.Where(c => counterNames.Contains(c.Name)).ToArray();
        }

        protected void RegisterCounters(CounterBase[] counters)
        {
            // Until a subclass registers counters, the list is empty and GetCounters returns
            // nothing.
            _counters = counters;
        }

        protected IEnumerable<T> GetRawMetrics<T>(MetricStoreQuery query) where T : DtoMetricBase
        {
            return _metricStore.GetMetrics<T>(query);
        }

        protected abstract List<ResourceEndpointData> SelectData(MetricStoreQuery query, string counterInstance, string[] counterNames = null);

        protected virtual IEnumerable<PerformanceCounterEntry> GetMetrics(long unixUtcFrom, long unixUtcTo, EDataSamplingRange samplingRange, int samplingFactor, bool groupByHost,
            string[] counterNames = null, bool useAverageGroupFunction = true)
        {
            var query = new MetricStoreQuery
            {
                TimestampFrom = unixUtcFrom,
                TimestampTo = unixUtcTo,
                SamplingRange = samplingRange,
                SamplingFactor = samplingFactor
            };
            // The instance passed is "total".
            var data = SelectData(query, DataHeaderContextTotal, counterNames);
            var samples = data.SelectMany(d => d.PerformanceSamples).ToList();
            // Returns before sampling, so the sampler is never built for an empty result.
            if (samples.Count == 0)
                return samples;

            var sampler = new PerformanceDataSampler(samplingRange, samplingFactor, useAverageGroupFunction);
            if (samplingRange != EDataSamplingRange.SamplingNone)
            {
                var fromUtc = unixUtcFrom.ParseUnixTimeSeconds();
                // An open end samples only up to the newest sample, not to the far end of
                // DateTimeOffset.
                var toUtc = unixUtcTo == LastUnixTimeSeconds ? samples.Max(s => s.TimeStampUtc) : unixUtcTo.ParseUnixTimeSeconds();
                data.ForEach(d => d.PerformanceSamples = sampler.DoSamplingData(fromUtc, toUtc, d.ProviderName, d.PerformanceSamples));
            }

            // With SamplingNone the raw samples are still merged across hosts when not grouping by
            // host.
            return groupByHost
                ? data.SelectMany(d => d.PerformanceSamples).ToList()
                : sampler.DoGroupSampledData(data.Select(d => d.PerformanceSamples));
        }
    }
}
