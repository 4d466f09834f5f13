// Stand-in for the LanroLia platform framework: bearer tokens of the sign-in service checked by [Authorize].
using System.Security.Claims;
using System.Text.Encodings.Web;
using LanroLia.Common.Authentication.Identity;
using LanroLia.Common.Services;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace LanroLia.Common.Authentication
{
    public static class WebAuthentication
    {
        public const string SchemeName = "Bearer";

        private sealed class TokenHandler : AuthenticationHandler<AuthenticationSchemeOptions>
        {
            private readonly IAuthorizationService _auth;

            public TokenHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder, IAuthorizationService auth)
                : base(options, logger, encoder)
            {
                _auth = auth;
            }

            protected override System.Threading.Tasks.Task<AuthenticateResult> HandleAuthenticateAsync()
            {
                string header = Request.Headers.Authorization;
                if (header == null || !header.StartsWith(SchemeName + " "))
                    return System.Threading.Tasks.Task.FromResult(AuthenticateResult.NoResult());

                var user = _auth.FindUserByToken(header.Substring(SchemeName.Length + 1).Trim());
                if (user == null)
                    return System.Threading.Tasks.Task.FromResult(AuthenticateResult.Fail("Token is expired or not valid."));

                var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.NameIdentifier, user.Uid ?? string.Empty), new Claim(ClaimTypes.Name, user.Name ?? string.Empty) }, SchemeName);
                return System.Threading.Tasks.Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), SchemeName)));
            }
        }

        /// <summary>
        /// Loads the users from the platform's settings and checks the sign-in service's tokens on [Authorize].
        /// </summary>
        public static IServiceCollection AddPlatformAuthentication(this IServiceCollection services, IPlatform platform)
        {
            platform.Services.GetService<IPlatformUserStore>()?.Load(platform.Parameters.AppConfig);
            services.AddSingleton(platform.Services.GetRequiredService<IAuthorizationService>());
            services.AddAuthentication(SchemeName).AddScheme<AuthenticationSchemeOptions, TokenHandler>(SchemeName, null);
            services.AddAuthorization();
            return services;
        }

        /// <summary>
        /// Authentication and authorization middleware; call between UseRouting and the endpoints.
        /// </summary>
        public static IApplicationBuilder UsePlatformAuthentication(this IApplicationBuilder app)
        {
            return app.UseAuthentication().UseAuthorization();
        }
    }
}
