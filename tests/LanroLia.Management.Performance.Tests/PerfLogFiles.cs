using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

// Logman is one instance per process: its tests must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanroLia.PerformanceManagement.Tests
{
    /// <summary>
    /// Makes the test data: a temp folder and PDH-CSV performance logs as logman writes them.
    /// </summary>
    internal static class PerfLogFiles
    {
        /// <summary>
        /// Mixed case as a collector set names them; stores answer lower-cased names, so reads from
        /// a store use LowerCounters.
        /// </summary>
        public static readonly string[] Counters = { @"\Processor(_Total)\% Processor Time", @"\Memory\Available MBytes" };
        public static readonly string[] LowerCounters = Counters.Select(c => c.ToLowerInvariant()).ToArray();

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "perf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A UTC time some minutes ago, whole seconds.
        /// </summary>
        public static DateTime MinutesAgo(int minutes)
        {
            var now = DateTime.UtcNow;
            // The sub-second part is dropped so a time written to a file or its name reads back
            // equal.
            return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, now.Second).AddMinutes(-minutes);
        }

        /// <summary>
        /// Writes the update file "{host}@{set}#{first}-{last}.csv" of the counters with one row per time; returns its name.
        /// </summary>
        public static string WriteUpdateFile(string folder, string host, string set, params (DateTime Time, double[] Values)[] rows)
        {
            // The name carries the first and last row times to the second; rows must not be empty,
            // as First() throws on none.
            var name = $"{host}@{set}#{rows.First().Time:yyyyMMddHHmmss}-{rows.Last().Time:yyyyMMddHHmmss}.csv";
            // Invariant culture keeps '.' as the decimal point whatever the machine's culture;
            // every cell is quoted.
            var lines = rows.Select(r => string.Join(",", new[] { r.Time.ToString("MM/dd/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture) }
                .Concat(r.Values.Select(v => v.ToString(CultureInfo.InvariantCulture))).Select(v => $"\"{v}\"")));
            // After the PDH-CSV time column, each counter is named under \\HOST with the host
            // upper-cased; lines end in CRLF.
            var header = string.Join(",", new[] { "(PDH-CSV 4.0) (Coordinated Universal Time)(0)" }.Concat(Counters.Select(c => @"\\" + host.ToUpperInvariant() + c)).Select(v => $"\"{v}\""));
            File.WriteAllText(Path.Combine(folder, name), string.Join("\r\n", new[] { header }.Concat(lines)) + "\r\n");
            return name;
        }
    }
}
