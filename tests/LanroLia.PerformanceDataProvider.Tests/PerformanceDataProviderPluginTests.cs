/*
 * Drives the performance data provider plugin through ExecuteCommand, using one shared instance
 * started from the shipped appsettings.json with its data folder moved to a temp folder of
 * generated records. Queries name a host, a resource group and a DtoPerformanceDataQuery. The
 * answer's header and rows are flattened into one string, so a whole result is compared at once.
 * Further tests check the refusal messages and the Test and RegisterHost commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanroLia.Common.DTO;
using LanroLia.Core;
using LanroLia.PerformanceManagement.DTO;
using LanroLia.Platform.Plugin.PerformanceDataProvider;
using LanroLia.Platform.Plugin.PerformanceDataProvider.DTO;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Xunit;

namespace LanroLia.PerformanceDataProvider.Tests
{
    public class PerformanceDataProviderPluginTests
    {
        /// <summary>
        /// T0 is the Unix-seconds time of every first record; Last serves as the end of queries
        /// that reach past all records.
        /// </summary>
        private const long T0 = 1765360000, Last = 253402300799;

        /// <summary>
        /// Static, so the plugin and its files are set up once and shared by every test of the
        /// class.
        /// </summary>
        private static readonly PerformanceDataProviderPlugin Plugin = StartPlugin();

        // The shipped settings with the store folder in a temp directory: telegraf_10s has two points 10 s apart,
        // telegraf_1m four points 60 s apart, of two hosts; every value is 10 x host x disk x point (1-based).
        // Beside each cpu total is a per-core record (cpu0, fully busy) that the answers must not count.
        private static PerformanceDataProviderPlugin StartPlugin()
        {
            var folder = Directory.CreateTempSubdirectory("metrics").FullName;
            File.WriteAllLines(Path.Combine(folder, "telegraf_10s.json"), Records(2, 10));
            File.WriteAllLines(Path.Combine(folder, "telegraf_1m.json"), Records(4, 60));
            var config = new ConfigurationBuilder()
                .AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))
                .AddInMemoryCollection(new Dictionary<string, string> { ["PerformanceDataProviderPlugin:PerformanceStore:DataFolder"] = folder })
                .Build();
            var plugin = new PerformanceDataProviderPlugin();
            Assert.True(plugin.Initialize(new RuntimePlatform(config)));
            return plugin;
        }

        /// <summary>
        /// Writes one JSON object per line for each point i and host k, with v = 10 x k x i. For
        /// example, host h2 at point 1 has v = 20: usage_idle 80, available 1980 of 2000, 20 bytes
        /// each way, and read bytes 20 on sda and 40 on sdb.
        /// </summary>
        private static IEnumerable<string> Records(int points, int step)
        {
            for (var i = 1; i <= points; i++)
            for (var k = 1; k <= 2; k++)
            {
                string Record(string name, object fields, string tag = null, string tagValue = null)
                {
                    var tags = new Dictionary<string, string> { ["host"] = "h" + k };
                    if (tag != null)
                        tags[tag] = tagValue;
                    // Point i is stamped T0 + step x (i - 1): at 0 and 10 s in the 10 s file, and
                    // at 0, 60, 120 and 180 s in the 1 m file.
                    return JsonConvert.SerializeObject(new { name, tags, fields, timestamp = T0 + step * (i - 1) });
                }

                var v = 10 * k * i;
                yield return Record("cpu", new { usage_idle = 100 - v }, "cpu", "cpu-total");
                // If this per-core record with usage_idle 0 were counted, the cpu answers below
                // would no longer equal v.
                yield return Record("cpu", new { usage_idle = 0 }, "cpu", "cpu0");
                yield return Record("mem", new { total = 1000 * k, available = 1000 * k - v });
                yield return Record("net", new { bytes_recv = v, bytes_sent = v }, "interface", "eth0");
                for (var d = 1; d <= 2; d++)
                    yield return Record("diskio", new { read_bytes = v * d, write_bytes = v * d, read_iops = v * d, write_iops = v * d }, "name", "sd" + (char)('a' + d - 1));
            }
        }

        /// <summary>
        /// A null counter sends an empty counter list, and the group's counters come back, as the
        /// memory case with total and used shows.
        /// </summary>
        private static DtoOperationResult Query(string host, string group, string resource, long to, string sampling, int factor = 1, string counter = null)
        {
            var query = new DtoPerformanceDataQuery
            {
                ResourceName = resource,
                FromTimeUtc = T0,
                ToTimeUtc = to,
                SamplingRange = sampling,
                SamplingFactor = factor,
                CounterNames = counter == null ? new string[0] : new[] { counter }
            };
            return Plugin.ExecuteCommand(PdpCommandNames.QueryHostResourceMonitor, new object[] { host, group, query }, null);
        }

        // Columns as name/context/host, then rows as seconds after T0 and their values.
        [Theory]
        [InlineData("cpu", "HostUsageEnum", T0 + 10, "SamplingNoneEnum", 1, null, "usage_guest/total/h1 usage_guest/total/h2|0:10,20 10:20,40")]
        [InlineData("MEMORY", "hostUsage", T0 + 10, "samplingNone", 1, null, "total/total/h1 used/total/h1 total/total/h2 used/total/h2|0:1000,10,2000,20 10:1000,20,2000,40")]
        [InlineData("disk", "HostUsageEnum", T0 + 10, "SamplingNoneEnum", 1, "read_bytes", "read_bytes/sda/h1 read_bytes/sdb/h1 read_bytes/sda/h2 read_bytes/sdb/h2|0:10,20,20,40 10:20,40,40,80")]
        [InlineData("network", "OverallUsageEnum", T0 + 10, "SamplingNoneEnum", 1, "bytes_sent", "bytes_sent/eth0/|0:30 10:60")]
        [InlineData("memory", "HostUsageEnum", T0 + 3600, "SamplingHourEnum", 1, "used", "used/total/h1 used/total/h2|0:15,30")]
        [InlineData("cpu", "HostUsageEnum", Last, "SamplingMinuteEnum", 2, null, "usage_guest/total/h1 usage_guest/total/h2|-40:15,30 80:30,60")]
        [InlineData("cpu", "OverallUsageEnum", Last, "SamplingMinuteEnum", 2, null, "usage_guest/total/|-40:45 80:90")]
        public void QueryHostResourceMonitor_AnswersTheGroupsUsage(string group, string resource, long to, string sampling, int factor, string counter, string expected)
        {
            // Used equals total minus available, so h1 at point 1 shows 1000 and 10. The network
            // case over OverallUsageEnum sums the hosts, 10 + 20 = 30, and leaves the node empty.
            var result = Query("local", group, resource, to, sampling, factor, counter);

            Assert.True(result.IsSuccess, result.Message);
            var data = (DtoNodePerformance)result.GetResult();
            Assert.Equal("local", data.NodeName);
            // Ordering by DataIndex puts the header names in the order of each row's values.
            var header = data.DataHeader.OrderBy(h => h.DataIndex).Select(h => $"{h.Name}/{h.Context}/{h.Node}");
            // Row times are printed as seconds after T0, so a bucket that starts before T0 shows
            // as negative, as -40 does.
            var rows = data.Data.Select(r => $"{r.TimeStampUtc - T0}:{string.Join(",", r.Data)}");
            Assert.Equal(expected, string.Join(" ", header) + "|" + string.Join(" ", rows));
        }

        [Theory]
        [InlineData("local", "gpu", "SamplingNoneEnum", "Resource group [Name:'gpu'] not found.")]
        [InlineData("h9", "cpu", "SamplingNoneEnum", "Host [Id:'h9'] not found.")]
        [InlineData("local", "cpu", "SamplingSecondEnum", "Sampling range or/and sampling factor is invalid. Upsampling not supported.")]
        public void QueryHostResourceMonitor_RefusesWithTheMessage(string host, string group, string sampling, string message)
        {
            // Each refusal has IsSuccess false and must carry exactly the expected message,
            // including the upsampling one for second sampling.
            var result = Query(host, group, "HostUsageEnum", Last, sampling);

            Assert.False(result.IsSuccess);
            Assert.Equal(message, result.Message);
        }

        [Fact]
        public void TestAndRegisterHost_AnswerAsWritten()
        {
            var test = Plugin.ExecuteCommand("Test", new object[0], null);
            var register = Plugin.ExecuteCommand(PdpCommandNames.RegisterHost, new object[] { new DtoRegisterHostSettings { Username = "u" } }, null);

            // Test succeeds with no result, while RegisterHost is refused with a message even
            // though settings are given.
            Assert.True(test.IsSuccess);
            Assert.Null(test.GetResult());
            Assert.False(register.IsSuccess);
            Assert.Equal("Host registration is not supported.", register.Message);
        }
    }
}
