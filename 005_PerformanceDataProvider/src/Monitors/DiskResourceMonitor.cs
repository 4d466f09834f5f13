/*
 * Exposes disk I/O as a resource monitor over DtoDiskIOMetric records. It registers four gauges,
 * for read and write bytes and for read and write IOPS, each copying one field of the record
 * unchanged. SelectData reads raw records from the store and passes them, with the requested
 * counters, to a PerformanceDataSelector keyed by host and disk name.
 */
using System.Collections.Generic;
using LanroLia.Performance.Client.DTO;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Utils;
using LanroLia.PerformanceManagement;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.ResourceMonitor;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors
{
    public sealed class DiskResourceMonitor : ResourceMonitorBase
    {
        public DiskResourceMonitor(IMetricStore metricStore) : base(metricStore)
        {
            var cs = new CounterBase[]
            {
                new Gauge<DtoDiskIOMetric>("read_bytes", m => m.Fields.ReadBytes),
                new Gauge<DtoDiskIOMetric>("write_bytes", m => m.Fields.WriteBytes),
                new Gauge<DtoDiskIOMetric>("read_iops", m => m.Fields.ReadIops),
                new Gauge<DtoDiskIOMetric>("write_iops", m => m.Fields.WriteIops),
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
            var rawData = GetRawMetrics<DtoDiskIOMetric>(query);

            // Two key selectors are given, host and then disk name, so records from separate disks
            // on one host stay apart.
            var selector = new PerformanceDataSelector<DtoDiskIOMetric>(rawData,
                                                                        counterInstance,
                                                                        GetCounters(counterNames),
                                                                        m => m.Tags.Host,
                                                                        m => m.Tags.Name);
            return selector.SelectData();
        }

    }
}
