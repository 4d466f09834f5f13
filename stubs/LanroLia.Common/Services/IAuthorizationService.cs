// Stand-in for the LanroLia platform framework: the sign-in service.
using System;
using LanroLia.Common.Authentication.DTO;
using LanroLia.Common.DTO;

namespace LanroLia.Common.Services
{
    public interface IAuthorizationService
    {
        /// <summary>
        /// Binds the service to the web host's services.
        /// </summary>
        void Initialize(IServiceProvider webServices);

        /// <summary>
        /// Signs the user in; the result holds the new token.
        /// </summary>
        DtoOperationResult Login(string username, string password, bool autoLogin);

        /// <summary>
        /// A new token for the session of <paramref name="token"/>, which ends; null when it is not valid.
        /// </summary>
        string RenewJwt(string token);

        /// <summary>
        /// Ends the session of the token; false when there is none.
        /// </summary>
        bool Logout(string token);

        /// <summary>
        /// The user of a valid token; null otherwise.
        /// </summary>
        DtoUser FindUserByToken(string token);

        DtoUser FindUserById(string userId);
    }
}
