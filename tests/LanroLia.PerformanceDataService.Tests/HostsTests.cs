/*
 * Checks the resource-monitor query and host-registration endpoints against metric records the
 * tests write themselves. Each test's constructor writes the same cpu records for two hosts into
 * metrics/telegraf_10s.json and metrics/telegraf_1m.json beside the program, with timestamps taken
 * from the static Start. The queries ask from 300 seconds before Start to "last". Registration is
 * checked through the task endpoints by polling until the task leaves the Running state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanroLia.PerformanceDataService.Tests
{
    [Collection(ProgramCollection.Name)]
    public class HostsTests
    {
        /// <summary>
        /// Now in Unix seconds, floored to the minute and moved back ten minutes, fixed once per
        /// test run; e.g. now 1234 gives 1200 - 600 = 600.
        /// </summary>
        private static readonly long Start = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 60 * 60 - 600;
        private readonly ProgramFixture _fixture;

        public HostsTests(ProgramFixture fixture)
        {
            _fixture = fixture;
            // 30 records per host, 10 seconds apart, so each host covers Start to Start + 290;
            // usage_idle is always 75.
            var records = Enumerable.Range(0, 30).SelectMany(i => new[] { "h1", "h2" }.Select(host =>
                $"{{\"name\":\"cpu\",\"tags\":{{\"host\":\"{host}\",\"cpu\":\"cpu-total\"}},\"fields\":{{\"usage_idle\":75}},\"timestamp\":{Start + i * 10}}}"));
            var folder = Path.Combine(ProgramFixture.ProgramFolder, "metrics");
            Directory.CreateDirectory(folder);
            foreach (var table in new[] { "telegraf_10s", "telegraf_1m" })
                File.WriteAllLines(Path.Combine(folder, table + ".json"), records);
        }

        private static object Query(string resourceName, string samplingRange) => new
        {
            resourceName, samplingRange, samplingFactor = 1,
            startTimeUtc = (Start - 300).ToString(), endTimeUtc = "last", counterNames = new[] { "usage_guest" }
        };

        [Theory]
        [InlineData("hostUsage", "samplingMinute", 2, 4, 25)]
        public async Task QueryResourceMonitor_AnswersUsageOfTheStoredRecords(string resourceName, string samplingRange, int columns, int rows, double value)
        {
            var answer = await _fixture.GetJsonAsync(HttpMethod.Post, "/api/v1/hosts/local/resourceMonitor/cpu/query", Query(resourceName, samplingRange));

            var header = (JArray)answer["dataHeader"];
            Assert.Equal(columns, header.Count);
            Assert.All(header, c => Assert.Equal("usage_guest", (string)c["name"]));
            if (columns == 2)
                Assert.Equal(new[] { "h1", "h2" }, header.Select(c => (string)c["hostName"]).OrderBy(h => h));
            // Rows with a null in any column are left out before counting, and every value in the
            // remaining rows must equal the expected one, 25 here for records whose usage_idle is
            // 75.
            var full = answer["data"].Where(r => r["data"].All(v => v.Type != JTokenType.Null)).ToList();
            Assert.Equal(rows, full.Count);
            Assert.All(full, r => Assert.All(r["data"], v => Assert.Equal(value, (double)v)));
        }

        [Theory]
        [InlineData("local", "gpu", "samplingMinute", "Resource group [Name:'gpu'] not found.")]
        public async Task QueryResourceMonitor_Refused_AnswersErrorWithPluginMessage(string host, string group, string samplingRange, string message)
        {
            var answer = await _fixture.GetJsonAsync(HttpMethod.Post, $"/api/v1/hosts/{host}/resourceMonitor/{group}/query",
                Query("hostUsage", samplingRange), status: HttpStatusCode.InternalServerError);

            // EndsWith lets the server put any prefix before the plugin's message.
            Assert.EndsWith(message, (string)answer["message"]);
        }

        [Fact]
        public async Task RegisterHost_TaskFailsWithPluginMessage_AndIsListed()
        {
            var token = await _fixture.LoginAsync();
            var taskId = (string)(await _fixture.GetJsonAsync(HttpMethod.Post, "/api/v1/hosts", new { username = "u", password = "p", protocol = "winrm" }, token))["taskId"];

            JToken task;
            // Polls every 100 ms while the task reports Running; any other state ends the loop and
            // is then checked to be Failed.
            while ((string)(task = await _fixture.GetJsonAsync(HttpMethod.Get, "/api/v1/tasks/" + taskId, token: token))["state"] == "Running")
                await Task.Delay(100);

            Assert.Equal("Failed", (string)task["state"]);
            Assert.Equal("Host registration is not supported.", (string)task["result"]["message"]);
            var tasks = await _fixture.GetJsonAsync(HttpMethod.Get, "/api/v1/tasks", token: token);
            // A finished task must still be listed among the members of /api/v1/tasks.
            Assert.Contains(taskId, tasks["members"].Select(t => (string)t["id"]));
        }

        [Fact]
        public async Task GetTask_UnknownId_Answers404()
        {
            var answer = await _fixture.SendAsync(HttpMethod.Get, "/api/v1/tasks/unknown", token: await _fixture.LoginAsync());

            Assert.Equal(HttpStatusCode.NotFound, answer.StatusCode);
        }
    }
}
