// Stand-in for the WinRM client library: a PowerShell session on a remote Windows host (see RemoteHost).
using System.Collections.Generic;
using System.IO;

namespace WinRM.PowershellClient
{
    /// <summary>
    /// Runs PowerShell commands on a remote host and uploads files to it
    /// </summary>
    public class PowerShellClient
    {
        private readonly RemoteHost _host;

        public PowerShellClient(HostId host, AuthenticationSettings auth, int timeoutInSeconds)
        {
            _host = RemoteHost.Get(host.Name);
        }

        /// <summary>
        /// Runs the command on the host and answers the value of its $commandResult
        /// </summary>
        public string Execute(string psCommand, bool useCredSSP = false, List<string> replaceableValues = null)
        {
            return _host.Run(psCommand);
        }

        /// <summary>
        /// Copies a local file into the host's folder given as a PowerShell expression
        /// </summary>
        public void Upload(string localFilePath, string remoteFolder, string remoteFileName)
        {
            _host.Upload(File.ReadAllText(localFilePath), remoteFolder, remoteFileName);
        }
    }
}
