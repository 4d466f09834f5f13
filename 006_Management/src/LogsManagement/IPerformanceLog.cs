using System.Collections.Generic;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// The stored performance log of one collector on one host.
    /// </summary>
    public interface IPerformanceLog
    {
        string DataCollectorName { get; }
        IEnumerable<PerformanceLogDataChunk> CommitLogResources(IEnumerable<IPerformanceLogResource> logResources);

        /// <summary>
        /// UNC path where the host uploads its log updates.
        /// </summary>
        string GetUNCName();
    }
}
