/*
 * Exposes the account endpoints under api/v1/account: anonymous login, plus logout, token renewal
 * and current-user lookup, which all require authorization. Each action forwards to the
 * IAuthenticationService taken from the service repository and turns its result into an HTTP
 * status. Tokens come back from the service without a prefix. They are returned to clients as
 * "Bearer " plus the token, so renewal strips that prefix again before passing the header value to
 * the service.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using LanroLia.Common.InterfaceProvider.Rest.Controllers;
using LanroLia.Common.InterfaceProvider.Rest.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.DataServices;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using LanroLia.Common.Data.Model.Platform;
using System.ComponentModel.DataAnnotations;
using System.Security.Authentication;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Controllers
{
    [Microsoft.AspNetCore.Mvc.Route("api/v1/account")]
    [Produces("application/json")]
    public class AccountController : ApiController
    {
        /// <summary>
        /// Resolved once in the constructor and shared by all four actions.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;

        public AccountController(IDataServiceRepository serviceRepository)
        {
            _authenticationService = serviceRepository?.GetService<IAuthenticationService>();
        }

        #region Authorization API

        /// <summary>
        /// Login method to obtain valid JWT token 
        /// </summary>
        [HttpPost("login")]
        [AllowAnonymous]
        [ProducesResponseType(typeof(AuthData), 200)]
        [ProducesResponseType(typeof(ErrorModel), 401)]
        public IActionResult Login([FromBody][Required] LoginData loginData)
        {
            try
            {
                // The service throws InvalidCredentialException when the platform login fails, and
                // the first catch maps that to 401. A null or empty token returned without an
                // exception is also treated as unauthorized.
                var token = _authenticationService.Login(loginData.Username, loginData.Password, loginData.Autologin);

                if(string.IsNullOrEmpty(token))
                {
                    return Unauthorized();
                }


                // The returned value has the "Bearer <token>" form that an Authorization header
                // uses.
                return Ok(new AuthData { Token = $"Bearer {token}" });
            }
            catch(InvalidCredentialException ex)
            {
                return Unauthorized(ex);
            }
            catch (System.Exception ex)
            {

                // Any other failure becomes a 500 whose body is only the exception message.
                return StatusCode(500, ex.Message);
            }
        }
        /// <summary>
        /// Logout method to expire the current JWT token
        /// </summary>
        [HttpPost("logout")]
        [Authorize]
        [ProducesResponseType(typeof(string), 200)]
        [ProducesResponseType(typeof(ErrorModel), 404)]
        public IActionResult Logout()
        {
            
            // No token found from request
            if(!_authenticationService.Logout(GetJwtToken()))
            {
                // A false result from the service's logout is reported as 404, not as 401.
                return NotFound();
            }

            return Ok("Logout successful");
        }

        /// <summary>
        /// Method to extend the expireation time of the JWT token
        /// </summary>
        [HttpPost("renewToken")]
        [Authorize]
        [ProducesResponseType(typeof(AuthData), 200)]
        [ProducesResponseType(typeof(ErrorModel), 401)]
        public async Task<ActionResult<AuthData>> RenewToken()
        {


            try
            {
                // This action reads the raw header rather than calling GetJwtToken like the other
                // actions. A missing header skips renewal and falls through to the 401 below.
                if(HttpContext.Request.Headers.TryGetValue("Authorization", out var token))
                {
                    // Every occurrence of "Bearer " is removed, not only a leading one.
                    var renewedToken = await _authenticationService.RenewTokenAsync(token.ToString().Replace("Bearer ",string.Empty));

                    if(!string.IsNullOrEmpty(renewedToken))
                    {
                        return Ok(new AuthData() { Token = $"Bearer {renewedToken}" });
                    }
                }

                // Reached when the header is absent or the service returned a null or empty token.
                return StatusCode(401);
            }
            catch(System.Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }


        /// <summary>
        /// Current user info from a JWT Bearer token
        /// </summary>
        [HttpGet("whoami")]
        [Authorize]
        [ProducesResponseType(typeof(SessionInfo), 200)]
        [ProducesResponseType(typeof(ErrorModel), 401)]
        public IActionResult WhoAmI()
        {
            // An expired or unknown token makes the lookup return null, which leads to the 401
            // branch.
            var user = _authenticationService.GetUserInfoByToken(GetJwtToken());

            if (user != null) 
                return Ok(new SessionInfo() { Uid = user.Uid, Username = user.Name, Email = user.Email });
            else
                return Unauthorized(new InvalidCredentialException("Token is expired or user not found."));
        }

        #endregion
    }
}
