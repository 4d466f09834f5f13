using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.CountersStore.EntityStore;
using LanroLia.PerformanceManagement.ResourceMonitor;
using Microsoft.Extensions.Configuration;
using WinRM.PowershellClient;
using Xunit;

namespace LanroLia.PerformanceManagement.Tests.Remote
{
    /// <summary>
    /// The host jobs as a caller runs them: HostResourceMonitor over Logman, with host1 played by the WinRM stand-in.
    /// </summary>
    public class HostMonitorTests
    {
        private static readonly AuthenticationData Admin = new AuthenticationData("administrator", "Host#2026");

        /// <summary>
        /// Shares a new log storage, initializes the monitor, registers host1, runs the job, then unregisters host1 and stops.
        /// </summary>
        private static void WithHost(string store, Action<HostResourceMonitor, RemoteHost> job, string folder = null)
        {
            // A caller passes its own folder when it must inspect the storage and database after
            // WithHost has unregistered the host.
            folder ??= PerfLogFiles.NewFolder();
            // The counter list uses the indexed keys Key:0 and Key:1, which
            // Microsoft.Extensions.Configuration binds as an array. StorageUser and
            // StoragePassword match the share user created below.
            var settings = new Dictionary<string, string>
            {
                ["PerformanceManagement:StorageRootPath"] = Path.Combine(folder, "updates"),
                ["PerformanceManagement:StorageShareName"] = "PerfUpdates",
                ["PerformanceManagement:StorageHostName"] = "127.0.0.1",
                ["PerformanceManagement:StorageUser"] = "perfupload",
                ["PerformanceManagement:StoragePassword"] = "Upload#2026",
                ["PerformanceManagement:UpdateIntervalInSeconds"] = "1",
                ["PerformanceManagement:CountersStore"] = store,
                ["PerformanceManagement:CountersStoreConnectionString"] = $"Data Source={Path.Combine(folder, "perf.db")}",
                [HostResourceMonitor.CountersKey + ":0"] = PerfLogFiles.Counters[0],
                [HostResourceMonitor.CountersKey + ":1"] = PerfLogFiles.Counters[1]
            };
            // RemoteHost.Root is static, so it is set before registration to put host1's folders
            // under this test's folder.
            RemoteHost.Root = Path.Combine(folder, "hosts");
            LocalShares.AddUser("perfupload", "Upload#2026");
            LocalShares.Share(settings["PerformanceManagement:StorageRootPath"], "PerfUpdates", "perfupload");
            var monitor = new HostResourceMonitor();
            monitor.Initialize(new ConfigurationBuilder().AddInMemoryCollection(settings).Build());
            try
            {
                monitor.RegisterHost("host1", "test.local", Admin);
                job(monitor, RemoteHost.Get("host1"));
            }
            finally
            {
                // Runs even when the job fails, so host1's collector set, logs and stored counters
                // are removed before the next test starts.
                monitor.UnregisterHost("host1", "test.local", Admin);
                monitor.Stop();
            }
        }

        /// <summary>
        /// The host's collector set writes its CSV log with one row per time; written again with more rows, the log has them appended.
        /// </summary>
        private static void WriteHostLog(RemoteHost host, params (DateTime, double[])[] rows)
        {
            // The file is written under its update-file name and then moved over one fixed log
            // name, so each call replaces the whole log. Tests therefore pass the earlier rows
            // again to model a log that grew.
            var name = PerfLogFiles.WriteUpdateFile(host.LogsFolder, host.Name, "set", rows);
            File.Move(Path.Combine(host.LogsFolder, name), Path.Combine(host.LogsFolder, "lanrolia.perf_000001.csv"), true);
        }

        /// <summary>
        /// Waits for the next whole second and answers it: the host hands over only the rows timed after the registration.
        /// </summary>
        private static DateTime NextSecond()
        {
            // MinutesAgo(0) truncates to the whole second, so adding one second gives the start of
            // the next second. Sleeping to 50 ms past it makes sure that time has already passed.
            // Example: at 10:00:05.300 this returns 10:00:06 after about 750 ms.
            var time = PerfLogFiles.MinutesAgo(0).AddSeconds(1);
            Thread.Sleep(time.AddMilliseconds(50) - DateTime.UtcNow);
            return time;
        }

        private static double[] Values(List<ResourceEndpointData> data)
        {
            // Keeps only host1's samples and sorts the values, so comparisons ignore which counter
            // and row a value came from. That is why expected arrays are sorted, as in {12.5, 25,
            // 2048, 4096}.
            return data.Where(d => d.ProviderName == "host1").SelectMany(d => d.PerformanceSamples).Select(s => s.Value).OrderBy(v => v).ToArray();
        }

        private static double[] WaitForValues(HostResourceMonitor monitor, DateTime fromUtc, int count)
        {
            var values = Values(monitor.SelectData(PerfLogFiles.Counters, fromUtc, DateTime.UtcNow));
            // Polls up to 50 more times at 200 ms intervals, about 10 seconds, then returns
            // whatever it has. A missing value therefore fails the caller's equality check rather
            // than timing out here.
            for (var i = 0; i < 50 && values.Length < count; i++)
            {
                Thread.Sleep(200);
                values = Values(monitor.SelectData(PerfLogFiles.Counters, fromUtc, DateTime.UtcNow));
            }
            return values;
        }

        [Theory]
        [InlineData("InMemory")]
        [InlineData("Sqlite")]
        public void RegisteredHostHoldsTheSetAndItsLogLandsInTheStore(string store)
        {
            WithHost(store, (monitor, host) =>
            {
                Assert.Equal(PerfLogFiles.Counters, host.CollectorSets["lanrolia.perf"]);
                Assert.Throws<InvalidOperationException>(() => monitor.RegisterHost("host1", "test.local", Admin));

                var time = NextSecond();
                WriteHostLog(host, (time, new[] { 12.5, 2048 }));
                Assert.Equal(new[] { 12.5, 2048 }, WaitForValues(monitor, time, 2));

                // The second log repeats the first row and adds one 3 s later. Getting exactly
                // four values means the repeated row is not stored twice.
                WriteHostLog(host, (time, new[] { 12.5, 2048 }), (time.AddSeconds(3), new[] { 25.0, 4096 }));
                Assert.Equal(new[] { 12.5, 25, 2048, 4096 }, WaitForValues(monitor, time, 4));
            });
        }

        [Theory]
        [InlineData("InMemory")]
        [InlineData("Sqlite")]
        public void QueryAnswersTheTimeRangeAndTheLastValues(string store)
        {
            WithHost(store, (monitor, host) =>
            {
                var time = NextSecond();
                WriteHostLog(host, (time, new[] { 1.5, 100 }), (time.AddSeconds(1), new[] { 2.5, 200 }));
                Assert.Equal(new[] { 1.5, 2.5, 100, 200 }, WaitForValues(monitor, time, 4));

                // Half a second splits the two rows, so each side of it selects one row, and
                // GetLastData answers the later row.
                Assert.Equal(new[] { 2.5, 200 }, Values(monitor.SelectData(PerfLogFiles.Counters, time.AddSeconds(0.5), DateTime.UtcNow)));
                Assert.Equal(new[] { 1.5, 100 }, Values(monitor.SelectData(PerfLogFiles.Counters, time, time.AddSeconds(0.5))));
                Assert.Equal(new[] { 2.5, 200 }, Values(monitor.GetLastData(PerfLogFiles.Counters)));
            });
        }

        [Fact]
        public void SuspendedHostIsFetchedAgainWhenResumed()
        {
            WithHost("InMemory", (monitor, host) =>
            {
                monitor.UpdateNodeState("host1", false);
                var time = NextSecond();
                WriteHostLog(host, (time, new[] { 3.5, 300 }));
                // Two and a half one-second update intervals pass while host1 is suspended, and
                // nothing may be fetched in that time.
                Thread.Sleep(2500);
                Assert.Empty(Values(monitor.SelectData(PerfLogFiles.Counters, time, DateTime.UtcNow)));

                monitor.UpdateNodeState("host1", true);
                Assert.Equal(new[] { 3.5, 300 }, WaitForValues(monitor, time, 2));
            });
        }

        [Fact]
        public void CheckReinstallsTheSetTheHostLost()
        {
            WithHost("InMemory", (monitor, host) =>
            {
                // Deletes the collector set on the host directly over PowerShell, outside the
                // monitor, so only CheckCollectorSet can bring it back.
                new PowerShellClient(new HostId("host1", 5986), new AuthenticationSettings(), 30).Execute("logman delete \"lanrolia.perf\"");
                Assert.Empty(host.CollectorSets);

                monitor.CheckCollectorSet("host1", "test.local", Admin);
                Assert.Equal(PerfLogFiles.Counters, host.CollectorSets["lanrolia.perf"]);
            });
        }

        [Fact]
        public void UnregisterRemovesTheSetTheHostLogsAndTheStoredCounters()
        {
            var folder = PerfLogFiles.NewFolder();
            var time = default(DateTime);
            RemoteHost host = null;
            WithHost("Sqlite", (monitor, h) =>
            {
                host = h;
                time = NextSecond();
                WriteHostLog(host, (time, new[] { 4.5, 400 }));
                // Waiting for both values makes sure the row reached the Sqlite store before
                // unregistering. The empty checks below then show removal rather than data that
                // was never stored.
                Assert.Equal(2, WaitForValues(monitor, time, 2).Length);
            }, folder);

            Assert.Empty(host.CollectorSets);
            Assert.Empty(Directory.GetFiles(host.LogsFolder));
            Assert.Empty(Directory.GetFiles(Path.Combine(folder, "updates")));
            Assert.Empty(new DbPerformanceCountersEF($"Data Source={Path.Combine(folder, "perf.db")}")
                .GetPerformanceDataProvider("host1", "lanrolia.perf").SelectPerformanceData(PerfLogFiles.LowerCounters, time.AddMinutes(-1), DateTime.UtcNow));
        }
    }
}
