/*
 * Exposes CPU load as a resource monitor over DtoCpuMetric records read from the metric store. The
 * constructor registers a single gauge, usage_guest, with the base class. SelectData reads raw
 * records for a query and hands them, with the requested counters, to a PerformanceDataSelector
 * that groups rows by host.
 */
using System.Collections.Generic;
using LanroLia.Performance.Client.DTO;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Utils;
using LanroLia.PerformanceManagement;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.ResourceMonitor;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors
{
    public sealed class CpuResourceMonitor : ResourceMonitorBase
    {
        public CpuResourceMonitor(IMetricStore metricStore)
            : base(metricStore)
        {
            var cs = new CounterBase[]
            {
                new Gauge<DtoCpuMetric>("usage_guest", 
                                        m => 100d - m.Fields.UsageIdle),
            };   

            RegisterCounters(cs);
        }

        protected override IEnumerable<PerformanceCounterEntry> GetMetrics(long unixUtcFrom, long unixUtcTo, EDataSamplingRange samplingRange, int samplingFactor, bool groupByHost,
            string[] counterNames = null, bool useAverageGroupFunction = true)
        {
            return base.GetMetrics(unixUtcFrom, unixUtcTo, samplingRange, samplingFactor, groupByHost, counterNames, false);
        }

        protected override List<ResourceEndpointData> SelectData(MetricStoreQuery query, string counterInstance, string[] counterNames = null)
        {
            var rawData = GetRawMetrics<DtoCpuMetric>(query);
            // Records are keyed by host tag only, because CPU records carry no per-device name
            // here.
            var selector = new PerformanceDataSelector<DtoCpuMetric>(rawData,
                                                                     counterInstance,
                                                                     GetCounters(counterNames),
                                                                     m => m.Tags.Host);
            
            return selector.SelectData();
        }
    }
}
