// Stand-in for the WinRM client library: a PowerShell session on a remote Windows host.
using System;
using System.Collections.Generic;

namespace WinRM.PowershellClient
{
    /// <summary>
    /// Runs PowerShell commands on a remote host and uploads files to it
    /// </summary>
    public class PowerShellClient
    {
        public PowerShellClient(HostId host, AuthenticationSettings auth, int timeoutInSeconds)
        {
        }

        public string Execute(string psCommand, bool useCredSSP = false, List<string> replaceableValues = null)
        {
            throw new NotImplementedException();
        }

        public void Upload(string localFilePath, string remoteFolder, string remoteFileName)
        {
            throw new NotImplementedException();
        }
    }
}
