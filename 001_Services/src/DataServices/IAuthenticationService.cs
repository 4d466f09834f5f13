using System.Threading.Tasks;
using LanroLia.Common.Authentication.DTO;
using Microsoft.AspNetCore.Http;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices
{
    /// <summary>
    /// Sign-in of the REST users.
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// Signs the user in and answers the token; throws InvalidCredentialException for a wrong user or password.
        /// </summary>
        string Login(string username, string password, bool autoLogin = false);

        /// <summary>
        /// A new token for a valid one; null otherwise.
        /// </summary>
        Task<string> RenewTokenAsync(string token);

        /// <summary>
        /// Ends the token's session; false when there is none.
        /// </summary>
        bool Logout(string token);

        /// <summary>
        /// Adds an uploaded SSL certificate to the platform.
        /// </summary>
        Task<bool> SaveSSL(IFormFile file);

        /// <summary>
        /// The user of a valid token; null otherwise.
        /// </summary>
        DtoUser GetUserInfoByToken(string token);

        /// <summary>
        /// The user with this id; null when there is none.
        /// </summary>
        DtoUser GetUserInfoById(string userId);
    }
}
