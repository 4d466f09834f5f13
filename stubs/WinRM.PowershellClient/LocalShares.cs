// Stand-in for this machine's SMB file shares and local users that remote hosts upload to.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace WinRM.PowershellClient
{
    /// <summary>
    /// The shares of this machine (share name to local folder and the user given access) and its local users
    /// </summary>
    public static class LocalShares
    {
        private static readonly ConcurrentDictionary<string, (string Folder, string User)> _shares = new ConcurrentDictionary<string, (string, string)>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, string> _users = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static void Share(string folderPath, string shareName, string userName)
        {
            Directory.CreateDirectory(folderPath);
            _shares[shareName] = (folderPath, userName);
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
            var parts = uncPath.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !_shares.TryGetValue(parts[1], out var share))
                throw new DirectoryNotFoundException($"The network path '{uncPath}' was not found");
            if (login == null || !string.Equals(login, share.User, StringComparison.OrdinalIgnoreCase) || !_users.TryGetValue(login, out var pwd) || pwd != password)
                throw new UnauthorizedAccessException($"Access is denied to '{uncPath}' for user '{login}'");
            return Path.Combine(new[] { share.Folder }.Concat(parts.Skip(2)).ToArray());
        }
    }
}
