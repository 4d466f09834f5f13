using System;
using System.Collections.Generic;
using LanroLia.Common.Authentication;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// A host that is the source of performance logs.
    /// </summary>
    public interface IPerformanceLogEndpoint
    {
        string Name { get; }
        /// <summary>
        /// Downloads the resources matching the counter file template to pathToDownload, using
        /// authToDownloadPath for access.
        /// </summary>
        IEnumerable<IPerformanceLogResource> DownloadLogResources(string performanceCounterFileTemplate,
            DateTime searchFromDateUtc, string pathToDownload, AuthenticationData authToDownloadPath);
    }
}
