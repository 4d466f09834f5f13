namespace LanroLia.PerformanceManagement
{
    /// <summary>
    /// Shares a local folder under a share name with full access for a user.
    /// </summary>
    public delegate void ShareFolder(string folderPath, string shareName, string userName);

    /// <summary>
    /// Adds a local user with a password (the user the hosts upload their logs as).
    /// </summary>
    public delegate void AddUser(string userName, string password);
}
