/*
 * Runs the same storage scenarios against the in-memory counter store and against the EF store
 * opened on a database file (kind sqlite). Update files written by PerfLogFiles are committed
 * through a PerformanceLogFs into chunks, and the chunks are bulk inserted. The data is then read
 * back through the store's data provider, a PerformanceMonitor and the ToDto conversion. Before
 * any insert, CreateStore connects the store and registers the collector set for host1 only.
 * Further tests cover empty logs, an unregistered host, a repeated insert, invalid monitor queries
 * and committing one file twice.
 */
using System;
using System.IO;
using System.Linq;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.CountersStore.EntityStore;
using LanroLia.PerformanceManagement.CountersStore.InMemoryStore;
using LanroLia.PerformanceManagement.Extensions;
using LanroLia.PerformanceManagement.LogsManagement.Store;
using LanroLia.Utils;
using Xunit;

namespace LanroLia.PerformanceManagement.Tests
{
    public class CountersStoreTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for every test, so each test gets its own folder
        /// and its own database file inside it.
        /// </summary>
        private readonly string _folder = PerfLogFiles.NewFolder();
        private readonly DataCollectorSet _set = PerformanceConfiguration.CreateConfiguration("lanrolia.perf", PerfLogFiles.Counters).Build(null);

        private IPerformanceCountersStorage CreateStore(string kind)
        {
            // Any kind other than sqlite gives the in-memory store.
            IPerformanceCountersStorage store = kind == "sqlite"
                ? new DbPerformanceCountersEF($"Data Source={Path.Combine(_folder, "perf.db")}")
                : new DbPerformanceCountersInMemory();
            // Connect is called before registration, and only host1 is registered; the host9 test
            // depends on that.
            store.Connect();
            store.RegisterPerformanceCollector("host1", _set);
            return store;
        }

        /// <summary>
        /// Commits the update files to the host's log and stores every chunk, as the log updater does.
        /// </summary>
        private long Store(IPerformanceCountersStorage store, params string[] files)
        {
            var log = new PerformanceLogFs("host1", _set.Name, new PerformanceLogFs.CreationContext { StorageRootPath = _folder, UseCounters = PerfLogFiles.Counters });
            var chunks = log.CommitLogResources(files.Select(f => new PerformanceLogUpdateFileResource(f)).ToList());
            // Returns the sum of the counts that the store reports for all chunks.
            return chunks.Sum(chunk => store.BulkInsertCounters(chunk.HostName, chunk.DataSetName, chunk.LogData));
        }

        [Theory]
        [InlineData("memory")]
        [InlineData("sqlite")]
        public void PerformanceLogIsStoredAndReadBack(string kind)
        {
            var store = CreateStore(kind);
            // Both times are in the past and one minute apart, so the range t1 to t2 covers both
            // rows of the file.
            var (t1, t2) = (PerfLogFiles.MinutesAgo(3), PerfLogFiles.MinutesAgo(2));
            var file = PerfLogFiles.WriteUpdateFile(_folder, "host1", "lanrolia.perf", (t1, new[] { 12.5, 2048 }), (t2, new[] { 30.25, 1024 }));

            // Two rows of two counter values each give four stored samples.
            Assert.Equal(4, Store(store, file));

            var provider = store.GetPerformanceDataProvider("host1", "lanrolia.perf");
            // Sorting by time, and within one time putting the processor value (below 100) ahead
            // of the memory value, makes the expected order 12.5, 2048, 30.25, 1024 whatever order
            // the provider returns.
            var all = provider.SelectPerformanceData(PerfLogFiles.LowerCounters, t1, t2.AddSeconds(1)).ToList();
            Assert.Equal(new[] { 12.5, 2048, 30.25, 1024 }, all.OrderBy(e => e.TimeStampUtc).ThenByDescending(e => e.Value < 100).Select(e => e.Value));
            // Without a range, the provider must answer only the samples of the latest time, t2:
            // 30.25 and 1024.
            Assert.Equal(new[] { 30.25, 1024 }, provider.SelectPerformanceData(PerfLogFiles.LowerCounters).Select(e => e.Value).OrderBy(v => v));
            // The wildcard processor path must match nothing, so only the memory counter's values
            // at t1 and t2 come back. With t2 as the upper bound, the t2 row must still be
            // included.
            Assert.Equal(new[] { 1024.0, 2048 }, provider.SelectPerformanceData(new[] { @"\processor(*)\% processor time", PerfLogFiles.LowerCounters[1] }, t1, t2).Select(e => e.Value).OrderBy(v => v));

            var monitor = new PerformanceMonitor("host1", provider, PerfLogFiles.LowerCounters);
            // Without arguments the monitor gives the two samples of the latest time. Given the
            // counters and the range, it gives all four. Its first NextSamples call gives the
            // latest two.
            Assert.Equal(2, monitor.GetSamples().Count());
            Assert.Equal(4, monitor.GetSamples(PerfLogFiles.Counters, t1, t2).Count());
            Assert.Equal(2, monitor.NextSamples().Count());

            // With the registry, the conversion must give one record per time, in unix seconds. It
            // must also give a header per counter that carries the node and the largest value
            // seen, which is 2048 for memory.
            var dto = all.ToDto("host1", store.GetPerformanceCountersRegistry());
            Assert.Equal(new[] { t1.ToUnixTimeSeconds(), t2.ToUnixTimeSeconds() }, dto.Data.Select(r => r.TimeStampUtc));
            Assert.Contains(dto.DataHeader, h => h.Name.Contains(@"\memory\available mbytes") && h.ValuesRange.MaxValue == 2048 && h.Node == "host1");
            Assert.Equal(new double?[] { 30.25, 1024 }, dto.Data[1].Data.OrderBy(v => v));
        }

        [Theory]
        [InlineData("memory")]
        [InlineData("sqlite")]
        public void TwoFilesInARowAreStoredAndTheMonitorGoesOnWithTheNewSamples(string kind)
        {
            var store = CreateStore(kind);
            // Four times one minute apart, from eight down to five minutes ago, oldest first.
            var t = Enumerable.Range(0, 4).Select(i => PerfLogFiles.MinutesAgo(8 - i)).ToArray();
            var monitor = new PerformanceMonitor("host1", store.GetPerformanceDataProvider("host1", "lanrolia.perf"), PerfLogFiles.LowerCounters);

            Store(store, PerfLogFiles.WriteUpdateFile(_folder, "host1", "lanrolia.perf", (t[0], new[] { 1.5, 10 }), (t[1], new[] { 2.5, 20 })));
            // After the first file is stored, the first NextSamples call must give only the two
            // samples at the file's latest time, t[1].
            Assert.Equal(new[] { t[1], t[1] }, monitor.NextSamples().Select(e => e.TimeStampUtc));
            // The second file's times all lie after t[1], and its four samples are stored beside
            // the first file's samples.
            Assert.Equal(4, Store(store, PerfLogFiles.WriteUpdateFile(_folder, "host1", "lanrolia.perf", (t[2], new[] { 3.5, 30 }), (t[3], new[] { 4.5, 40 }))));

            // The next call must give every sample after t[1]: both rows of the second file, not
            // only its latest row.
            Assert.Equal(new[] { 3.5, 4.5, 30, 40 }, monitor.NextSamples().Select(e => e.Value).OrderBy(v => v));
            // Over the whole range t[0] to t[3], all eight samples of both files come back.
            Assert.Equal(8, monitor.GetSamples(PerfLogFiles.Counters, t[0], t[3]).Count());
        }

        [Theory]
        [InlineData("memory")]
        [InlineData("sqlite")]
        public void AnEmptyLogStoresNothing(string kind)
        {
            // The name has the host@set#from-to.csv form with equal times, and the file's content
            // is empty.
            var file = "host1@lanrolia.perf#20260101000000-20260101000000.csv";
            File.WriteAllText(Path.Combine(_folder, file), "");

            // In both stores, an empty log must store zero samples rather than fail.
            Assert.Equal(0, Store(CreateStore(kind), file));
        }

        [Fact]
        public void TheMemoryStoreStoresNothingOfAnUnregisteredHost()
        {
            // The update file names host9 while only host1 is registered, so the memory store must
            // report 0.
            Assert.Equal(0, Store(CreateStore("memory"), PerfLogFiles.WriteUpdateFile(_folder, "host9", "lanrolia.perf", (PerfLogFiles.MinutesAgo(1), new[] { 1.0, 2 }))));
        }

        [Fact]
        public void TheSqliteStoreCountsNoSampleItCouldNotSave()
        {
            var store = CreateStore("sqlite");
            var file = PerfLogFiles.WriteUpdateFile(_folder, "host1", "lanrolia.perf", (PerfLogFiles.MinutesAgo(1), new[] { 1.0, 2 }));

            Assert.Equal(2, Store(store, file));
            // Storing the same file a second time must count 0 samples in the sqlite store.
            Assert.Equal(0, Store(store, file));
        }

        /// <summary>
        /// The cases are a reversed range (from now to one minute ago), an empty counter list, and
        /// a counter the monitor was not given. Each must throw ArgumentException.
        /// </summary>
        [Theory]
        [InlineData(0, 1, @"\processor(_total)\% processor time")]
        [InlineData(1, 0, null)]
        [InlineData(1, 0, @"\system\threads")]
        public void MonitorRefusesAReversedRangeAndNoOrUnknownCounters(int fromMinutesAgo, int toMinutesAgo, string counter)
        {
            // The store holds no data, so any exception must come from the argument checks.
            var monitor = new PerformanceMonitor("host1", CreateStore("memory").GetPerformanceDataProvider("host1", "lanrolia.perf"), PerfLogFiles.LowerCounters);

            // A null counter case stands for an empty counter array.
            Assert.Throws<ArgumentException>(() => monitor.GetSamples(counter == null ? new string[0] : new[] { counter },
                PerfLogFiles.MinutesAgo(fromMinutesAgo), PerfLogFiles.MinutesAgo(toMinutesAgo)));
        }

        [Fact]
        public void AnUpdateFileIsCommittedOnce()
        {
            var log = new PerformanceLogFs("host1", _set.Name, new PerformanceLogFs.CreationContext { StorageRootPath = _folder });
            var time = PerfLogFiles.MinutesAgo(1);
            var file = PerfLogFiles.WriteUpdateFile(_folder, "host1", "lanrolia.perf", (time, new[] { 1.0, 2 }));
            var resource = new PerformanceLogUpdateFileResource(file);

            // The first commit gives one chunk carrying the host, the set name and the time of the
            // file's only row. Committing the same resource again on the same log must give
            // nothing.
            var chunk = Assert.Single(log.CommitLogResources(new[] { resource }));
            Assert.Equal(("host1", "lanrolia.perf", time), (chunk.HostName, chunk.DataCollectorName, chunk.LastTimeUtc));
            Assert.Empty(log.CommitLogResources(new[] { resource }));
        }

        [Fact]
        public void NoDataGivesANodeWithoutRecords()
        {
            // Even an empty entry sequence gives a DTO named after the host, with no records.
            var dto = Enumerable.Empty<PerformanceCounterEntry>().ToDto("host1");
            Assert.Equal("host1", dto.NodeName);
            Assert.Empty(dto.Data);
            // HasData must be false for a record holding only 0 and null.
            Assert.False(new DTO.DtoPerformanceRecord { Data = new double?[] { 0, null } }.HasData());
        }
    }
}
