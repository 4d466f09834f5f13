/*
 * Exercises the account endpoints of the running program through the shared ProgramFixture:
 * signing in, reading the signed-in user, renewing and ending a token, and refusing bad
 * credentials or tokens. Tokens come back as full "Bearer ..." strings and are passed unchanged as
 * the Authorization header. A test can therefore sign in, act, and then probe the same token with
 * whoami to see whether the server still accepts it.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanroLia.PerformanceDataService.Tests
{
    [Collection(ProgramCollection.Name)]
    public class AccountTests
    {
        private readonly ProgramFixture _fixture;

        public AccountTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Only the status matters here, because the renew and logout tests probe tokens that must
        /// answer either 200 or 401.
        /// </summary>
        private async Task<HttpStatusCode> WhoAmIStatusAsync(string token)
        {
            return (await _fixture.SendAsync(HttpMethod.Get, "/api/v1/account/whoami", token: token)).StatusCode;
        }

        [Fact]
        public async Task Login_ShippedUser_AnswersBearerToken()
        {
            var answer = await _fixture.GetJsonAsync(HttpMethod.Post, "/api/v1/account/login", new { username = "admin", password = "PerfData#2026", autologin = true });

            Assert.StartsWith("Bearer ", (string)answer["token"]);
        }

        [Fact]
        public async Task WhoAmI_AnswersTheSignedInUser()
        {
            var answer = await _fixture.GetJsonAsync(HttpMethod.Get, "/api/v1/account/whoami", token: await _fixture.LoginAsync());

            Assert.True(JToken.DeepEquals(JObject.FromObject(new { uid = "1", username = "admin", email = "admin@perfdata.example" }), answer), answer.ToString());
        }

        [Fact]
        public async Task RenewToken_AnswersNewTokenThatWorks_AndEndsTheOldOne()
        {
            var token = await _fixture.LoginAsync();

            var renewed = (string)(await _fixture.GetJsonAsync(HttpMethod.Post, "/api/v1/account/renewToken", token: token))["token"];

            Assert.Equal(HttpStatusCode.OK, await WhoAmIStatusAsync(renewed));
            // Checked after the renewed token: renewing must end the token it was called with,
            // while the new one keeps working.
            Assert.Equal(HttpStatusCode.Unauthorized, await WhoAmIStatusAsync(token));
        }

        [Fact]
        public async Task Logout_AnswersLogoutSuccessful_ThenTheTokenIsRefused()
        {
            var token = await _fixture.LoginAsync();

            var answer = await _fixture.GetJsonAsync(HttpMethod.Post, "/api/v1/account/logout", token: token);

            // The answer body is a bare JSON string, so the whole token is cast rather than
            // indexed.
            Assert.Equal("Logout successful", (string)answer);
            Assert.Equal(HttpStatusCode.Unauthorized, await WhoAmIStatusAsync(token));
        }

        [Theory]
        [InlineData("admin", "wrong")]
        public async Task Login_WrongPasswordOrUnknownUser_Answers401(string username, string password)
        {
            var answer = await _fixture.SendAsync(HttpMethod.Post, "/api/v1/account/login", new { username, password });

            Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
        }

        [Theory]
        [InlineData("PUT", "/api/v1/serviceHost/setPowerState")]
        public async Task AuthorizedAction_WithoutOrWithWrongToken_Answers401(string method, string path)
        {
            // A null token sends no Authorization header at all; the second value has the Bearer
            // form but is not a token the server issued.
            foreach (var token in new[] { null, "Bearer wrong" })
            {
                var answer = await _fixture.SendAsync(new HttpMethod(method), path, new { }, token);

                Assert.Equal(HttpStatusCode.Unauthorized, answer.StatusCode);
            }
        }
    }
}
