// Stand-in for the Aerospike-backed metric store: the metric records of the measurements cpu, mem, diskio and net.
namespace LanroLia.Performance.Client.DTO
{
    /// <summary>
    /// A metric record: its time in unix seconds.
    /// </summary>
    public abstract class DtoMetricBase
    {
        public long Timestamp { get; set; }
    }

    /// <summary>
    /// A metric record with its tags and fields.
    /// </summary>
    public abstract class DtoMetricBase<TTags, TFields> : DtoMetricBase
    {
        public TTags Tags { get; set; }
        public TFields Fields { get; set; }
    }

    public class DtoHostTags
    {
        public string Host { get; set; }
    }

    public sealed class DtoCpuMetric : DtoMetricBase<DtoHostTags, DtoCpuMetric.CpuFields>
    {
        public sealed class CpuFields
        {
            public double UsageIdle { get; set; }
        }
    }

    public sealed class DtoMemoryMetric : DtoMetricBase<DtoHostTags, DtoMemoryMetric.MemoryFields>
    {
        public sealed class MemoryFields
        {
            public double Total { get; set; }
            public double Available { get; set; }
        }
    }

    public sealed class DtoDiskIOMetric : DtoMetricBase<DtoDiskIOMetric.DiskTags, DtoDiskIOMetric.DiskFields>
    {
        public sealed class DiskTags : DtoHostTags
        {
            public string Name { get; set; }
        }

        public sealed class DiskFields
        {
            public double ReadBytes { get; set; }
            public double WriteBytes { get; set; }
            public double ReadIops { get; set; }
            public double WriteIops { get; set; }
        }
    }

    public sealed class DtoNetworkMetric : DtoMetricBase<DtoNetworkMetric.NetworkTags, DtoNetworkMetric.NetworkFields>
    {
        public sealed class NetworkTags : DtoHostTags
        {
            public string Interface { get; set; }
        }

        public sealed class NetworkFields
        {
            public double BytesRecv { get; set; }
            public double BytesSent { get; set; }
        }
    }
}
