// Stand-in for the Aerospike-backed metric store: a query of one table's records in a time range.
namespace LanroLia.Performance.Client
{
    /// <summary>
    /// Table and time range (unix seconds, both inclusive) of a metrics query.
    /// </summary>
    public sealed class GetMetricsQuery
    {
        public GetMetricsQuery(string table, long timestampFrom, long timestampTo)
        {
            Table = table;
            TimestampFrom = timestampFrom;
            TimestampTo = timestampTo;
        }

        public string Table { get; }
        public long TimestampFrom { get; }
        public long TimestampTo { get; }
    }
}
