// Stand-in for the Aerospike-backed metric store: reads Telegraf JSON records, one file per table.
using System;
using System.Collections.Generic;
using System.IO;
using LanroLia.Performance.Client.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace LanroLia.Performance.Client
{
    /// <summary>
    /// Metric store client over a folder holding the file <c>&lt;table&gt;.json</c> of each table:
    /// one JSON record a line, as Telegraf's json serializer writes it (name, tags, fields, timestamp in unix seconds).
    /// Of the cpu records only the totals (tag cpu = cpu-total, or no cpu tag) are answered, not the per-core ones.
    /// </summary>
    public class PerformanceClient : IPerformanceClient
    {
        private static readonly Dictionary<Type, string> Measurements = new Dictionary<Type, string>
        {
            [typeof(DtoCpuMetric)] = "cpu",
            [typeof(DtoMemoryMetric)] = "mem",
            [typeof(DtoDiskIOMetric)] = "diskio",
            [typeof(DtoNetworkMetric)] = "net",
        };

        private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() }
        });

        private readonly string _folder;

        public PerformanceClient(DtoPerformanceClientSettings settings)
        {
            _folder = Path.Combine(AppContext.BaseDirectory, settings.DataFolder);
        }

        /// <summary>
        /// Makes the table ready to be queried: creates the store folder and the table's file if missing.
        /// </summary>
        public void CreateSecondaryIndexes(string table)
        {
            Directory.CreateDirectory(_folder);
            using (new FileStream(TablePath(table), FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
            }
        }

        public IEnumerable<T> GetMetrics<T>(GetMetricsQuery query) where T : DtoMetricBase
        {
            var measurement = Measurements[typeof(T)];
            var metrics = new List<T>();
            using var reader = new StreamReader(new FileStream(TablePath(query.Table), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;

                var record = JObject.Parse(line);
                var timestamp = (long)record["timestamp"];
                var cpu = (string)record["tags"]?["cpu"];
                if ((string)record["name"] == measurement && timestamp >= query.TimestampFrom && timestamp <= query.TimestampTo
                    && (measurement != "cpu" || cpu == null || cpu == "cpu-total"))
                    metrics.Add(record.ToObject<T>(Serializer));
            }

            return metrics;
        }

        private string TablePath(string table)
        {
            return Path.Combine(_folder, table + ".json");
        }
    }
}
