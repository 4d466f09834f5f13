// Shared fixture "ProgramFixture" (collection "Program"): runs the real program, with Program.Main's configuration, from the
// test output folder on the address WebHost:Ip of its appsettings.json (HTTP 9500, HTTPS 9543); tests use [Collection(ProgramCollection.Name)] and its helpers.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanroLia.PerformanceDataService.Tests
{
    /// <summary>
    /// Test classes in this collection run one after another and share one ProgramFixture, so one
    /// program serves them all.
    /// </summary>
    [CollectionDefinition(Name)]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
        public const string Name = "Program";
    }

    public sealed class ProgramFixture : IDisposable
    {
        /// <summary>The address the program listens on: WebHost:Ip of the appsettings.json beside it.</summary>
        public static readonly string Ip = (string)JObject.Parse(File.ReadAllText(Path.Combine(ProgramFolder, "appsettings.json")))["WebHost"]["Ip"];
        public static readonly string HttpsUrl = $"https://{Ip}:9543";
        public static readonly string HttpUrl = $"http://{Ip}:9500";
        private readonly Process _program;

        public ProgramFixture()
        {
            // Built before the program starts; it keeps no connection until the first request.
            Client = new HttpClient(new HttpClientHandler
            {
                AllowAutoRedirect = false,
                ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator
            }) { BaseAddress = new Uri(HttpsUrl) };
            _program = StartProgram();
            string line;
            // Blocks until the program prints a line containing " started." or closes its output.
            while ((line = _program.StandardOutput.ReadLine()) != null && !line.Contains(" started."))
            {
            }

            // Output ended before the start line, so the error output is reported instead.
            if (line == null)
                throw new InvalidOperationException("The program did not start: " + _program.StandardError.ReadToEnd());
        }

        /// <summary>HTTPS client of the program; redirects are not followed, its self-signed certificate is accepted.</summary>
        public HttpClient Client { get; }

        /// <summary>Folder of the program (metrics/, wwwroot/ and appsettings.json beside it).</summary>
        public static string ProgramFolder => AppContext.BaseDirectory;

        /// <summary>Starts the program as a process; its output is redirected.</summary>
        public static Process StartProgram()
        {
            // Uses the dotnet host named by DOTNET_HOST_PATH when set, otherwise dotnet from PATH.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = ProgramFolder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // ArgumentList quotes the path if it holds spaces.
            start.ArgumentList.Add(Path.Combine(ProgramFolder, "LanroLia.PerformanceDataService.dll"));
            return Process.Start(start);
        }

        /// <summary>Signs the shipped user in; answers the "Bearer ..." token.</summary>
        public async Task<string> LoginAsync()
        {
            var answer = await SendAsync(HttpMethod.Post, "/api/v1/account/login", new { username = "admin", password = "PerfData#2026" });
            return (string)JObject.Parse(await answer.Content.ReadAsStringAsync())["token"];
        }

        /// <summary>Sends a request with an optional JSON body and Authorization header.</summary>
        public Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, object body = null, string token = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.TryAddWithoutValidation("Authorization", token);
            return Client.SendAsync(request);
        }

        /// <summary>Sends the request and parses the JSON answer; asserts the status.</summary>
        public async Task<JToken> GetJsonAsync(HttpMethod method, string path, object body = null, string token = null, HttpStatusCode status = HttpStatusCode.OK)
        {
            var answer = await SendAsync(method, path, body, token);
            var text = await answer.Content.ReadAsStringAsync();
            // The failure message shows the status and the body.
            Assert.True(answer.StatusCode == status, $"{answer.StatusCode}: {text}");
            return JToken.Parse(text);
        }

        public void Dispose()
        {
            // Windows has no SIGTERM, so the program is killed there. Elsewhere SIGTERM lets it
            // shut down on its own.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                _program.Kill();
            else
                Process.Start("kill", $"-TERM {_program.Id}")?.WaitForExit();
            // After 15 s the whole process tree is killed.
            if (!_program.WaitForExit(15000))
                _program.Kill(true);
            Client.Dispose();
        }
    }
}
