/*
 * Adapts the platform authorization service to the REST layer's IAuthenticationService. It covers
 * login, logout, token validation and renewal, user lookup, and storing an uploaded certificate
 * through the security provider. Most calls pass straight through; the added work is trimming
 * inputs, raising failed logins as InvalidCredentialException and buffering uploads into bytes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using LanroLia.Common;
using LanroLia.Common.Authentication.DTO;
using LanroLia.Common.Command;
using LanroLia.Common.DTO;
using LanroLia.Common.InterfaceProvider.Rest;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Common.InterfaceProvider.Rest.Components;
using LanroLia.Common.Log;
using LanroLia.Common.Security;
using LanroLia.Common.Services;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Components;
using System.Security.Authentication;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices.Distributed
{

    internal sealed class AuthenticationService : DataServiceBase, IAuthenticationService
    {
        private IAuthorizationService _authService;
        private ISecurityProvider _secProvider;
        private Microsoft.AspNetCore.Identity.SignInManager<DtoUser> _signInManager;

        private PerformanceDataProviderComponent _adapter;

        public AuthenticationService(IPlatform platform, IServiceProvider webServices, PerformanceDataProviderComponent adapter)
        {
            _adapter = adapter;

            // The authorization service is initialized with the web service provider here, before
            // any method below uses it.
            _authService = platform.Services.GetService<IAuthorizationService>();
            _secProvider = platform.GetSecurityProvider();
            _authService.Initialize(webServices);
            _signInManager = webServices.GetService<Microsoft.AspNetCore.Identity.SignInManager<DtoUser>>();
        }


        public PlatformTokenInfo ValidateToken(string jwtToken)
        {
            // A null, empty or whitespace token is rejected without calling the authorization
            // service. Otherwise a token counts as valid when a user is found for its trimmed
            // value.
            var user = string.IsNullOrWhiteSpace(jwtToken) ? null : _authService.FindUserByToken(jwtToken.Trim());

            return new PlatformTokenInfo()
            {
                IsValid = user != null
            };

        }


    
    /// <inheritdoc />
    public string Login(string username, string password, bool autoLogin = false)
        {
            // Only the username is trimmed; the password is passed unchanged. On success the
            // result is cast to the token string.
            var result = _authService.Login(username.Trim(), password, autoLogin);

            if (!result.IsSuccess)
                throw new InvalidCredentialException(result.Message);

            return (string) result.GetResult();
        }

        public async Task<string> RenewTokenAsync(string token)
        {
            // RenewJwt runs synchronously; its result is wrapped in a completed task to fit the
            // async signature.
            return await Task.FromResult(_authService.RenewJwt(token));
        }

        public bool Logout(string token)
        {

            return _authService.Logout(token);

        }


        /// <inheritdoc />
        public async Task<bool> SaveSSL(Microsoft.AspNetCore.Http.IFormFile file)
        {
            // The whole upload is copied into memory because the security provider takes the
            // certificate as a byte array.
            using (var ms = new MemoryStream())
            {
                await file.CopyToAsync(ms);
                var certData = ms.ToArray();

                return _secProvider.AddCertificate(certData);
            }
        }

        /// <inheritdoc />
        public DtoUser GetUserInfoByToken(string token)
        {
            // Remove leading and trailing white space, including \n, \r, <space>, <tab>, and so on...
            return _authService.FindUserByToken(token.Trim());
        }

        /// <inheritdoc />
        public DtoUser GetUserInfoById(string userId)
        {
            return _authService.FindUserById(userId);
        }
    }
}
