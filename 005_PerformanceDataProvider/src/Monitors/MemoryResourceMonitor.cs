/*
 * Supplies the memory resource group as two gauges over memory metrics, grouped per host with no
 * per-tag split.
 */
using System.Collections.Generic;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.ResourceMonitor;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Utils;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors;

public sealed class MemoryResourceMonitor : ResourceMonitorBase
{
    public MemoryResourceMonitor(IMetricStore metricStore)
        : base(metricStore)
    {
        // Total is read directly, and used is derived as Total minus Available; for example, Total
        // 16 GB with Available 4 GB gives 12 GB.
        var counterInfo = new CounterBase[]
        {
            new Gauge<DtoMemoryMetric>(DataHeaderContextTotal, m => m.Fields.Total), 
            new Gauge<DtoMemoryMetric>("used", m => m.Fields.Total - m.Fields.Available)
        };

        RegisterCounters(counterInfo);
    }

    protected override IEnumerable<PerformanceCounterEntry> GetMetrics(long unixUtcFrom, long unixUtcTo, EDataSamplingRange samplingRange,
        int samplingFactor, bool groupByHost, string[] counterNames = null, bool useAverageGroupFunction = true)
    {
        // Whatever the caller passes, useAverageGroupFunction is forced to false for these
        // counters.
        return base.GetMetrics(unixUtcFrom, unixUtcTo, samplingRange, samplingFactor, groupByHost, counterNames, false);
    }

    protected override List<ResourceEndpointData> SelectData(MetricStoreQuery query, string counterInstance, string[] counterNames = null)
    {
        // There is no tag selector, so every entry keeps the counterInstance passed in and each
        // host yields one set of samples.
        var selector = new PerformanceDataSelector<DtoMemoryMetric>(
            GetRawMetrics<DtoMemoryMetric>(query),
            counterInstance,
            GetCounters(counterNames),
            hostSelector: m => m.Tags.Host);

        return selector.SelectData();
    }
}
