using NLog;
using LanroLia.PerformanceManagement.Configuration.Counters;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace LanroLia.PerformanceManagement.LogsManagement.Store;

/// <summary>
/// Manage the performance logs that are stored on the file system.
/// </summary>
internal class PerformanceLogFs : IPerformanceLog
{
    /// <summary>
    /// The class represents the creation context that is using for the instance creation
    /// </summary>
    public class CreationContext
    {
        /// <summary>
        /// Root path where the performance logs are located
        /// <remarks>A local or remote path</remarks>
        /// </summary>
        public string StorageRootPath;
        public string StorageRemoteUpdatePath;
        public string StorageRemoteRootPath;

        /// <summary>
        /// Describe the counter names which is used by the associated performance collector.
        /// </summary>
        public IEnumerable<string> UseCounters;

        /// <summary>
        /// True the log file will be deleted after the file is read
        /// </summary>
        public bool DeleteFileAfterRead=false;

    }

    private string _hostName;
    private string _collectorName;
    private string _storageRootPath;
    private string _storageRemoteUpdatePath;
    private string _storageRemoteRootPath;
    private Dictionary<string, PerformanceLogUpdateFileResource> _updateFiles;
    private IPerformanceLogCounterNameResolver _countersNameResolver;
    private bool _deleteFileAfterRead;

    private static readonly NLog.ILogger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Initialize a new instance of the class.
    /// </summary>
    /// <param name="hostName"></param>
    /// <param name="collectorName"></param>
    /// <param name="context"></param>
    public PerformanceLogFs(string hostName, string collectorName, CreationContext context)
    {
        // context is required: only StorageRootPath is read from it null-safely, and the other
        // fields are read directly.
        _hostName = hostName;
        _collectorName = collectorName;
        _storageRootPath = context?.StorageRootPath;

        _storageRemoteUpdatePath = context.StorageRemoteUpdatePath;
        _deleteFileAfterRead= context.DeleteFileAfterRead;
        _storageRemoteRootPath = context.StorageRemoteRootPath;
   
        // Both steps must run here: every reader shares the resolver, and CommitLogResources needs
        // _updateFiles.
        RegisterCounters(context.UseCounters);
        Initialize();
    }


    /// <summary>
    /// Return the name of the data performance collector name which data stored in the log.
    /// </summary>
    public string DataCollectorName => _collectorName;

    /// <summary>
    /// Return the name of the data collector host.
    /// </summary>
    public string HostName => _hostName;

    /// <summary>
    /// Return the instance of new performance log resource reader initialized for specified log resource.
    /// </summary>
    /// <param name="resourceDescriptor">Log resource descriptor</param>
    /// <returns>The log resource reader</returns>
    /// <exception cref="ArgumentException"></exception>
    public virtual IPerformanceLogResourceReader GetLogResourceData(IPerformanceLogResource resourceDescriptor)
    {
        // Only update-file resources can be read. Their location is the storage root joined with
        // the resource name.
        if (!( resourceDescriptor is PerformanceLogUpdateFileResource))
        {
            throw new ArgumentException("Invalid resource passed");
        }

        // The reader is returned unopened, and the caller must Open it. With _deleteFileAfterRead
        // set, the file is deleted on Close once it has been read to the end.
        return new PerformanceLogUpdateFileReader(GetResourceLocation(resourceDescriptor?.Resource), _countersNameResolver, _deleteFileAfterRead);
    }

    /// <summary>
    /// Get the concatenated list of log resource files that included in specified timeframe 
    /// and prepare the performance log for reading.
    /// </summary>
    /// <param name="logResources"></param>
    /// <returns></returns>
    public virtual IEnumerable<PerformanceLogDataChunk> CommitLogResources(IEnumerable<IPerformanceLogResource> logResources)
    {
        // Null input returns null, not an empty list.
        if ( logResources == null)
        {
            _logger?.Warn("No data specified in commit log.");
            return null;
        }

        // Other resource kinds are dropped without a log entry. The filter is lazy, and both Count
        // calls and the loop enumerate logResources again, so it must be re-enumerable.
        var onlyUpdateResourcesList = logResources.Where(res => 
        res is PerformanceLogUpdateFileResource);

        var resourceList = new List<PerformanceLogDataChunk>(onlyUpdateResourcesList.Count());

        _logger?.Debug($"Committing the '{onlyUpdateResourcesList?.Count()}' resource files ...");

        foreach (var logRes in onlyUpdateResourcesList)
        {
            // Skip if the resource is already scheduled for update
            if (_updateFiles.ContainsKey(logRes.Resource))
            {
                // Names that differ only in case match, because _updateFiles ignores case. Entries
                // are never removed, so each file commits at most once per instance.
                continue;
            }

            // Create the resource descriptor
            PerformanceLogUpdateFileResource updateResource = null;
            try
            {
                // Create parses the name again. A malformed name is logged and that resource
                // skipped, so the rest of the batch still commits.
                updateResource = PerformanceLogUpdateFileResource.Create(logRes);
            }
            catch ( Exception ex)
            {
                _logger?.Error($"Failed to create the log file resource [Resource:'{logRes?.Resource ?? "undefined"}', Host :'{logRes?.HostName ?? "undefined" }', Collector:'{ logRes.CollectorName}' ](Error:'{ex.Message}')");
            }
            
            if ( updateResource == null)
            {
                continue;
            }

            // The resource is marked as committed before its chunk is built.
            _updateFiles.Add(updateResource.Resource, updateResource);

            // Prepare the data chunk 
            resourceList.Add(new PerformanceLogDataChunk()
            {
                DataCollectorName = updateResource.CollectorName,
                DataSetName = _collectorName,
                HostName = updateResource.HostName,
                FirstTimeUtc = updateResource.FirstTimeUtc,
                LastTimeUtc = updateResource.LastTimeUtc,
                LogData = GetLogResourceData(updateResource)
            });

            _logger?.Debug($"Resource [Name:'{logRes.Resource}'] has been committed.");
        }
        return resourceList;
    }


    string IPerformanceLog.GetUNCName()
    {
        // Example: remote root "srv" and update path "perf" give \\srv\perf.
        return @"\\" + _storageRemoteRootPath + @"\" + _storageRemoteUpdatePath;
    }

    /// <summary>
    /// Rescan the properties of the log resource
    /// </summary>
    public void Rescan()
    {
    }

    /// <summary>
    /// Initialize the instance of log storage.
    /// </summary>
    private void Initialize()
    {
        _updateFiles = new Dictionary<string, PerformanceLogUpdateFileResource>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    ///  Return the log resource path 
    /// </summary>
    /// <param name="resource"></param>
    /// <returns></returns>
    private string GetResourceLocation(string resource)
    {
        // Path.Combine throws on a null part and returns the resource unchanged when it is rooted.
        return Path.Combine(_storageRootPath, resource);
    }

    #region Instance Counter metadata resolver
    /// <summary>
    /// Register the counters for counter metadata resolver.
    /// </summary>
    /// <param name="useCounters"></param>
    private void RegisterCounters(IEnumerable<string> useCounters)
    {
        // Each log gets its own resolver, so counter indexes apply to one collector only.
        var  resolver = new PerformanceLogCounterNameResolver();
        resolver.RegisterCounters(useCounters);

        _countersNameResolver = resolver;
    }
    #endregion
}
