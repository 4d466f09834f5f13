using System;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// A performance log resource (an update file) of a host's collector.
    /// </summary>
    public interface IPerformanceLogResource
    {
        DateTime FirstTimeUtc { get; }
        DateTime LastTimeUtc { get; }
        /// <summary>
        /// In the file-system store, this is a file name joined to the storage root and used as a
        /// case-insensitive key.
        /// </summary>
        string Resource { get; }
        string HostName { get; }
        string CollectorName { get; }
    }
}
