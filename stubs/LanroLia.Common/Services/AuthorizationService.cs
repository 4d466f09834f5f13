// Stand-in for the LanroLia platform framework: sign-in with opaque random tokens kept in memory.
using System;
using System.Collections.Concurrent;
using System.Security.Authentication;
using System.Security.Cryptography;
using LanroLia.Common.Authentication.DTO;
using LanroLia.Common.Authentication.Identity;
using LanroLia.Common.DTO;
using Microsoft.Extensions.DependencyInjection;

namespace LanroLia.Common.Services
{
    internal sealed class AuthorizationService : IAuthorizationService
    {
        private sealed record Session(DtoUser User, bool AutoLogin, DateTime Expires);

        private readonly IServiceProvider _services;
        private readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();

        public AuthorizationService(IServiceProvider services)
        {
            _services = services;
        }

        private IPlatformUserStore Users => _services.GetRequiredService<IPlatformUserStore>();

        /// <inheritdoc />
        public void Initialize(IServiceProvider webServices)
        {
        }

        /// <inheritdoc />
        public DtoOperationResult Login(string username, string password, bool autoLogin)
        {
            var user = Users.FindUser(username, password);
            if (user == null)
                return DtoOperationResult.Failed(new InvalidCredentialException("Invalid user name or password."));

            return DtoOperationResult.Complete<string>(NewToken(user, autoLogin));
        }

        /// <inheritdoc />
        public string RenewJwt(string token)
        {
            return FindUserByToken(token) != null && _sessions.TryRemove(token, out var session) ? NewToken(session.User, session.AutoLogin) : null;
        }

        /// <inheritdoc />
        public bool Logout(string token)
        {
            return token != null && _sessions.TryRemove(token, out _);
        }

        /// <inheritdoc />
        public DtoUser FindUserByToken(string token)
        {
            return token != null && _sessions.TryGetValue(token, out var session) && session.Expires > DateTime.UtcNow ? session.User : null;
        }

        /// <inheritdoc />
        public DtoUser FindUserById(string userId)
        {
            return Users.FindById(userId);
        }

        private string NewToken(DtoUser user, bool autoLogin)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            _sessions[token] = new Session(user, autoLogin, DateTime.UtcNow.AddHours(autoLogin ? 24 * 7 : 1));
            return token;
        }
    }
}
