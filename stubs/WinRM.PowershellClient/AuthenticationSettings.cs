// Stand-in for the WinRM client library: the credentials a remote session signs in with.
namespace WinRM.PowershellClient
{
    /// <summary>
    /// Credentials of a remote session
    /// </summary>
    public class AuthenticationSettings
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
    }
}
