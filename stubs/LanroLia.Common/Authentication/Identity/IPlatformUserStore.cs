// Stand-in for the LanroLia platform framework: the store of the users who may sign in.
using LanroLia.Common.Authentication.DTO;
using Microsoft.Extensions.Configuration;

namespace LanroLia.Common.Authentication.Identity
{
    public interface IPlatformUserStore
    {
        /// <summary>
        /// Reads the users from the configuration.
        /// </summary>
        void Load(IConfiguration configuration);

        /// <summary>
        /// The user with this name and password; null when there is none.
        /// </summary>
        DtoUser FindUser(string username, string password);

        /// <summary>
        /// The user with this id; null when there is none.
        /// </summary>
        DtoUser FindById(string uid);
    }
}
