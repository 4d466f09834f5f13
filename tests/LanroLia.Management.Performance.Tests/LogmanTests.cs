/*
 * Initializes the process-wide Logman from in-memory settings that pick a Sqlite counters store,
 * then checks that it created its storage root. The same Sqlite database is then filled directly:
 * host1's collector set is registered, a one-row update file is parsed through PerformanceLogFs,
 * and its data is bulk inserted. A monitor opened through Logman must see both counters.
 * StopLogman runs in finally, so the singleton is stopped even when an assertion fails.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.CountersStore.EntityStore;
using LanroLia.PerformanceManagement.Extensions;
using LanroLia.PerformanceManagement.LogsManagement.Store;
using Microsoft.Extensions.Configuration;
using Xunit;

namespace LanroLia.PerformanceManagement.Tests
{
    public class LogmanTests
    {
        [Fact]
        public void LogmanOpensAMonitorOnTheSqliteStoreOfItsSettings()
        {
            var folder = PerfLogFiles.NewFolder();
            // One connection string serves both Logman's settings and the DbPerformanceCountersEF
            // below, so both work on the same database file.
            var connection = $"Data Source={Path.Combine(folder, "perf.db")}";
            Logman.Instance.Initialize(new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
            {
                ["PerformanceManagement:StorageRootPath"] = Path.Combine(folder, "logs"),
                ["PerformanceManagement:StorageShareName"] = "perflogs",
                ["PerformanceManagement:StorageHostName"] = "127.0.0.1",
                ["PerformanceManagement:CountersStore"] = "Sqlite",
                ["PerformanceManagement:CountersStoreConnectionString"] = connection
            }).Build(), null);
            try
            {
                Assert.True(Directory.Exists(Path.Combine(folder, "logs")));

                var set = PerformanceConfiguration.CreateConfiguration("lanrolia.perf", PerfLogFiles.Counters).Build(null);
                var store = new DbPerformanceCountersEF(connection);
                store.RegisterPerformanceCollector("host1", set);
                var time = PerfLogFiles.MinutesAgo(1);
                var file = PerfLogFiles.WriteUpdateFile(folder, "host1", set.Name, (time, new[] { 5.5, 512 }));
                store.BulkInsertCounters("host1", set.Name, new PerformanceLogFs("host1", set.Name, new PerformanceLogFs.CreationContext { StorageRootPath = folder })
                    .GetLogResourceData(new PerformanceLogUpdateFileResource(file)));

                var dto = Logman.Instance.OpenMonitor("host1", set).GetSamples().ToDto("host1");

                // Stored header names come back lower-cased and without the instance, so
                // \Processor(_Total)\% Processor Time is read as \processor\% processor time.
                // Sorting makes the check independent of column order.
                Assert.Equal(new[] { @"\memory\available mbytes", @"\processor\% processor time" }, dto.DataHeader.Select(h => h.Name).OrderBy(n => n));
            }
            finally
            {
                Logman.Instance.StopLogman();
            }
        }
    }
}
