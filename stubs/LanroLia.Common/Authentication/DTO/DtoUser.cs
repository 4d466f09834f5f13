// Stand-in for the LanroLia platform framework: a user known to the sign-in service.
using LanroLia.DTO;

namespace LanroLia.Common.Authentication.DTO
{
    /// <summary>
    /// A signed-in user.
    /// </summary>
    public class DtoUser : DtoBase
    {
        public string Uid { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }
}
