// Stand-in for the LanroLia platform framework: users held in memory, read from the settings section "Users".
using System.Collections.Generic;
using System.Linq;
using LanroLia.Common.Authentication.DTO;
using LanroLia.Utils.Extensions;
using Microsoft.Extensions.Configuration;

namespace LanroLia.Common.Authentication.Identity.Stores
{
    public class UserRuntimeStore : IPlatformUserStore
    {
        private sealed class UserRecord
        {
            public string Uid { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public string Email { get; set; }
        }

        private List<UserRecord> _users = new List<UserRecord>();

        /// <inheritdoc />
        public void Load(IConfiguration configuration)
        {
            _users = configuration?.GetObject<List<UserRecord>>("Users") ?? new List<UserRecord>();
        }

        /// <inheritdoc />
        public DtoUser FindUser(string username, string password)
        {
            return ToDto(_users.FirstOrDefault(u => u.Username == username && u.Password == password));
        }

        /// <inheritdoc />
        public DtoUser FindById(string uid)
        {
            return ToDto(_users.FirstOrDefault(u => u.Uid == uid));
        }

        private static DtoUser ToDto(UserRecord user)
        {
            return user == null ? null : new DtoUser { Uid = user.Uid, Name = user.Username, Email = user.Email };
        }
    }
}
