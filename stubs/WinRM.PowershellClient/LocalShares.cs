// Stand-in for this machine's SMB file shares and local users that remote hosts upload to.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace WinRM.PowershellClient
{
    /// <summary>
    /// The shares of this machine (share name to local folder) and the users allowed to write to them
    /// </summary>
    public static class LocalShares
    {
        private static readonly ConcurrentDictionary<string, string> _shares = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, string> _users = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void Share(string shareName, string localPath)
        {
            Directory.CreateDirectory(localPath);
            _shares[shareName] = localPath;
        }

        public static void AddUser(string login, string password)
        {
            _users[login] = password;
        }

        /// <summary>
        /// Gives the local folder that a UNC path (\\machine\share\folder) names, for a user signed in with the password
        /// </summary>
        internal static string Resolve(string uncPath, string login, string password)
        {
            if (login == null || !_users.TryGetValue(login, out var pwd) || pwd != password)
                throw new UnauthorizedAccessException($"Access is denied to '{uncPath}' for user '{login}'");
            var parts = uncPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !_shares.TryGetValue(parts[1], out var root))
                throw new DirectoryNotFoundException($"The network path '{uncPath}' was not found");
            return Path.Combine(new[] { root }.Concat(parts.Skip(2)).ToArray());
        }
    }
}
