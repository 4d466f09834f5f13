// Stand-in for the LanroLia platform framework: a login and password pair.
namespace LanroLia.Common.Authentication
{
    /// <summary>
    /// Credentials used to reach a host or a share.
    /// </summary>
    public class AuthenticationData
    {
        public string Login { get; set; }
        public string Password { get; set; }

        public AuthenticationData(string login, string password)
        {
            Login = login;
            Password = password;
        }
    }
}
