/*
 * Checks the program as a whole: its Swagger document over HTTPS, the redirect from HTTP to HTTPS,
 * and that a second instance fails while the shared one holds the ports.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace LanroLia.PerformanceDataService.Tests
{
    [Collection(ProgramCollection.Name)]
    public class ServiceTests
    {
        private readonly ProgramFixture _fixture;

        public ServiceTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task SwaggerJson_OverHttps_DescribesActionsWithDocComments()
        {
            var swagger = await _fixture.GetJsonAsync(HttpMethod.Get, "/swagger/v1/swagger.json");

            Assert.Equal("Performance Data Service REST API", (string)swagger["info"]["title"]);
            Assert.Equal("Get a running task by its unique identifier", (string)swagger["paths"]["/api/v1/tasks/{taskId}"]["get"]["summary"]);
            Assert.NotNull(swagger["paths"]["/api/v1/hosts/{hostId}/resourceMonitor/{resourceGroup}/query"]["post"]);
        }

        [Fact]
        public async Task Http_RedirectsToHttps()
        {
            const string path = "/swagger/v1/swagger.json";
            // A separate client that does not follow redirects, so the 307 itself and its Location
            // header can be inspected.
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

            var answer = await http.GetAsync(ProgramFixture.HttpUrl + path);

            Assert.Equal(HttpStatusCode.TemporaryRedirect, answer.StatusCode);
            Assert.Equal(ProgramFixture.HttpsUrl + path, answer.Headers.Location.ToString());
        }

        [Fact]
        public async Task Start_PortTaken_FailsWithExitCodeOne()
        {
            // The fixture's program already listens on the configured ports, so this second start
            // must fail to bind.
            using var second = ProgramFixture.StartProgram();

            // Standard error is read to the end before waiting for exit, so the process cannot
            // block on a full output pipe.
            var error = await second.StandardError.ReadToEndAsync();
            await second.WaitForExitAsync();

            Assert.Equal(1, second.ExitCode);
            Assert.Contains("Failed to start PerformanceDataService. Error ('Failed to bind to address", error);
        }
    }
}
