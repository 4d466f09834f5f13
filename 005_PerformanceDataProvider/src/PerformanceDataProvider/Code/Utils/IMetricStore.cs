using LanroLia.Utils.Extensions;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Utils
{
    public sealed class MetricStoreQuery
    {
        public long TimestampFrom { get; set; }
        public long TimestampTo { get; set; }
        public int SamplingFactor { get; set; }
        public EDataSamplingRange SamplingRange { get; set; }
    }
}
