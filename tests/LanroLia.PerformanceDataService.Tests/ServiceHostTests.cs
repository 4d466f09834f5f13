/*
 * Tests the serviceHost endpoints of the running program: host settings, power actions, log
 * collection and log level. Most requests go through a local helper that signs in afresh for each
 * call. The log-collection test instead keeps one token so it can poll its task and download the
 * resulting zip. Changes such as the log level stay in the program shared by the whole collection.
 */
using System;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanroLia.PerformanceDataService.Tests
{
    [Collection(ProgramCollection.Name)]
    public class ServiceHostTests
    {
        private readonly ProgramFixture _fixture;

        public ServiceHostTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Prefixes the path with /api/v1/serviceHost and sends a token from a new login, so each
        /// call stands on its own.
        /// </summary>
        private async Task<HttpResponseMessage> SendAsync(string method, string path, object body = null)
        {
            return await _fixture.SendAsync(new HttpMethod(method), "/api/v1/serviceHost" + path, body, await _fixture.LoginAsync());
        }

        [Fact]
        public async Task GetServiceHostSettings_AnswersThisMachine()
        {
            var answer = await _fixture.GetJsonAsync(HttpMethod.Get, "/api/v1/serviceHost", token: await _fixture.LoginAsync());

            Assert.Equal(Environment.MachineName, (string)answer["hostName"]);
            // The program and the tests run on the same machine, so its name, OS description and
            // the configured WebHost:Ip must match what the test process sees.
            Assert.Equal(ProgramFixture.Ip, (string)answer["ipAddress"]);
            Assert.Equal(RuntimeInformation.OSDescription, (string)answer["osDescription"]);
        }

        [Theory]
        [InlineData("shutdown", HttpStatusCode.OK)]
        [InlineData("restart", HttpStatusCode.OK)]
        [InlineData("restartService", HttpStatusCode.OK)]
        [InlineData(9, HttpStatusCode.BadRequest)]
        public async Task SetPowerState_AnswersOkForKnownActions_400Otherwise(object powerAction, HttpStatusCode status)
        {
            // The action is an object so that both strings and a number can be sent; the number 9
            // must be rejected with 400.
            Assert.Equal(status, (await SendAsync("PUT", "/setPowerState", new { powerAction })).StatusCode);
        }

        [Fact]
        public async Task CollectLogs_TaskResultDownloadsZipOfTheLogFolder()
        {
            var token = await _fixture.LoginAsync();
            var taskId = (string)(await _fixture.GetJsonAsync(HttpMethod.Post, "/api/v1/serviceHost/collectLogs", new { includeWebServerLogs = true }, token))["taskId"];

            JToken task;
            while ((string)(task = await _fixture.GetJsonAsync(HttpMethod.Get, "/api/v1/tasks/" + taskId, token: token))["state"] == "Running")
                await Task.Delay(100);

            var url = (string)task["result"]["value"]["logsUrl"];
            Assert.StartsWith(ProgramFixture.HttpsUrl + "/", url);
            // The download goes through the fixture's client, which accepts the program's
            // self-signed certificate, and the zip must hold the log file perf_data_service.log.
            using (var zip = new ZipArchive(await _fixture.Client.GetStreamAsync(url)))
                Assert.Contains(zip.Entries, e => e.Name == "perf_data_service.log");
        }

        [Fact]
        public async Task CollectLogs_NothingSelected_AnswersError()
        {
            var answer = await SendAsync("POST", "/collectLogs", new { includeWebServerLogs = false });

            Assert.Equal(HttpStatusCode.InternalServerError, answer.StatusCode);
            // This error body is plain text, not JSON, so it is compared as read.
            Assert.Equal("No log files selected or all selected files are not supported by the runtime platform.", await answer.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SetLogSettings_ThenGetAnswersTheNewLevel()
        {
            Assert.Equal(HttpStatusCode.OK, (await SendAsync("PUT", "/logSettings", new { logLevel = 1 })).StatusCode);

            var answer = await _fixture.GetJsonAsync(HttpMethod.Get, "/api/v1/serviceHost/logSettings", token: await _fixture.LoginAsync());

            Assert.Equal(1, (int)answer["logLevel"]);
        }

        [Theory]
        [InlineData(7)]
        public async Task SetLogSettings_LevelNLogCannotTake_Answers400(int logLevel)
        {
            Assert.Equal(HttpStatusCode.BadRequest, (await SendAsync("PUT", "/logSettings", new { logLevel })).StatusCode);
        }
    }
}
