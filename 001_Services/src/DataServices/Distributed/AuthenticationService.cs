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

            _authService = platform.Services.GetService<IAuthorizationService>();
            _secProvider = platform.GetSecurityProvider();
            _authService.Initialize(webServices);
            _signInManager = webServices.GetService<Microsoft.AspNetCore.Identity.SignInManager<DtoUser>>();
        }


        public PlatformTokenInfo ValidateToken(string jwtToken)
        {
            var user = string.IsNullOrWhiteSpace(jwtToken) ? null : _authService.FindUserByToken(jwtToken.Trim());

            var res = new PlatformTokenInfo()
            {
                IsValid = user != null
            };

            return res;

        }


    
    /// <inheritdoc />
    public string Login(string username, string password, bool autoLogin = false)
        {
            var result = _authService.Login(username.Trim(), password, autoLogin);

            if (!result.IsSuccess)
                throw new InvalidCredentialException(result.Message);

            return (string) result.GetResult();
        }

        public async Task<string> RenewTokenAsync(string token)
        {
            var result = await Task.FromResult(_authService.RenewJwt(token));

            return result;
        }

        public bool Logout(string token)
        {

            var result = _authService.Logout(token);

            return result;

        }


        /// <inheritdoc />
        public async Task<bool> SaveSSL(Microsoft.AspNetCore.Http.IFormFile file)
        {
            using (var ms = new MemoryStream())
            {
                await file.CopyToAsync(ms);
                var certData = ms.ToArray();

                var result = _secProvider.AddCertificate(certData);
                
                return result;
            }
        }

        /// <inheritdoc />
        public DtoUser GetUserInfoByToken(string token)
        {
            // Remove leading and trailing white space, including \n, \r, <space>, <tab>, and so on...
            var result = _authService.FindUserByToken(token.Trim());

            return result;
        }

        /// <inheritdoc />
        public DtoUser GetUserInfoById(string userId)
        {
            var result = _authService.FindUserById(userId);

            return result;
        }
    }
}
