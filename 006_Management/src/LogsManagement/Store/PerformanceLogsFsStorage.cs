using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.Configuration;
using LanroLia.Utils;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;


namespace LanroLia.PerformanceManagement.LogsManagement.Store;

/// <summary>
/// This class manage the performance log data( specified in CSV format) by FS structure.
/// 
/// </summary>
internal class PerformanceLogsFsStorage:IPerformanceLogsStorage
{
    private string _storageRootPath;
    private string _storageRemoteUpdatePath;
    private AuthenticationData _authentication;
    private string _currentHostName;
    private ConcurrentDictionary<string, PerformanceLogFs> _logs;
    private NLog.ILogger _logger;
    private bool _deleteFileAfterRead;

    /// <summary>
    /// Performance log context
    /// </summary>
    public class CreationContext
    {
        /// <summary>
        /// Root path where the performance logs are located
        /// <remarks>A local or remote path</remarks>
        /// </summary>
        public string StorageRootPath;
        public string StorageRemotePath;

        public string StorageRemoteAccessUser;
        public string StorageRemoteAccessPwd;

        public string StorageRootNameForRemoteAccess;

        public bool DeleteFileAfterRead;
    }

    /// <summary>
    /// Initialize a new instance of the class.
    /// </summary>
    /// <param name="context"></param>
    public PerformanceLogsFsStorage(CreationContext context)
    {
        _logger = NLog.LogManager.GetCurrentClassLogger();
        _storageRootPath = context.StorageRootPath;
        _storageRemoteUpdatePath = context.StorageRemotePath;
        _deleteFileAfterRead = context.DeleteFileAfterRead;

        // Both paths are required, even for local storage.
        if (string.IsNullOrEmpty(_storageRootPath) || string.IsNullOrEmpty(_storageRemoteUpdatePath))
        {
            throw new ArgumentNullException(nameof(context), "Performance: FS log storage can not be started because path to storage is 'Undefined'. Setup the valid storage path in file 'appsettings.json']");
        }

        if (!Path.IsPathRooted(_storageRootPath))
        {
            // A relative root is resolved against the drive root of the application directory, not
            // the working directory. Example: "logs" with base directory C:\app\ gives C:\logs.
            _storageRootPath = new DirectoryInfo(Path.Combine(System.IO.Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory), _storageRootPath)).FullName;
        }

        _authentication = new AuthenticationData(context.StorageRemoteAccessUser, context.StorageRemoteAccessPwd);
        _currentHostName = context.StorageRootNameForRemoteAccess;

        _logger.Trace("CurrentHostName = '" + (string.IsNullOrEmpty(_currentHostName) ? "null" : _currentHostName) + "'");

        // Order of fallbacks: the configured name, then the machine name, then the first adapter
        // IP if the machine name is not in DNS. The result can still be null. It becomes the host
        // part of each log's remote path.
        if (string.IsNullOrEmpty(_currentHostName))
        {
            _currentHostName = Environment.MachineName;

            _logger.Trace("CurrentHostName = '" + _currentHostName + ". [System.Environment.MachineName]");


            if (!NetHelper.IsHostInDns(_currentHostName))
            {
                _currentHostName = NetHelper.GetIpsForNetworkAdapters()?.FirstOrDefault()?.ToString();
                _logger.Trace("CurrentHostName = '" + _currentHostName + "'. [HostInDns]");
            }
        }
        _logs = new ConcurrentDictionary<string, PerformanceLogFs>();
        _logger?.Warn($"Instance of Performance log storage has been created ([StorageType:'FileSystem', Path:'{_storageRootPath}', RemoteUpdatePath :'{_storageRemoteUpdatePath}', RemotePathAuth:'{_authentication.Login}'])");
    }

    /// <summary>
    /// Return the authentication data to access the remote log files.
    /// </summary>
    public AuthenticationData Authentication => _authentication;


    /// <summary>
    /// Return root path for new log files
    /// </summary>
    public string StorageRootPath => _storageRootPath;


    /// <summary>
    /// The class provide a key for storing performance log into the dictionary
    /// </summary>
    private static class LogKeyBuilder
    {
        public static string GetKey(string hostName, string collectorName)
        {
            // Example: host "h1" and collector "c1" give "h1$c1". Keys compare case-sensitively.
            return hostName + '$' + collectorName;
        }
    };

    /// <summary>
    /// Register the new log collector in log.
    /// </summary>
    /// <param name="hostName"></param>
    /// <param name="collectorSet"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    public virtual IPerformanceLog RegisterPerformanceCollector(string hostName, DataCollectorSet collectorSet)
    {
        if (string.IsNullOrEmpty(hostName)) { throw new ArgumentNullException(nameof(hostName), $"Failed to register performance collector [Name:'Undefined']"); }
        if (collectorSet == null) { throw new ArgumentNullException(nameof(collectorSet), $"Failed to register performance collector [Name:'{hostName}']"); }

        _logger?.Warn($"Register performance collector [Name:'{collectorSet.Name}'] for host [Name:'{hostName}'] ...");

        // Checking first avoids building a second log. The TryAdd below still decides between two
        // concurrent registrations.
        if (_logs.TryGetValue(LogKeyBuilder.GetKey(hostName, collectorSet.Name), out var log))
        {
            _logger?.Warn($"Performance collector registration skipped because collector with [Name:'{collectorSet.Name}'] is already registered for host [Name:'{hostName}']");
            return log;
        }

        // First() throws InvalidOperationException when the set has no performance counter
        // collector. Only the first such collector's counters are used.
        var context = new PerformanceLogFs.CreationContext()
            {
                StorageRootPath = _storageRootPath,
                StorageRemoteUpdatePath = _storageRemoteUpdatePath,
                StorageRemoteRootPath = _currentHostName,
                DeleteFileAfterRead = _deleteFileAfterRead,
                UseCounters = collectorSet.Collectors.Where(c => c is Configuration.Counters.PerformanceCounterDataCollector).Select(p => p as Configuration.Counters.PerformanceCounterDataCollector).First().Counters
            };
        log = new PerformanceLogFs(hostName, collectorSet.Name, context);

        // If a concurrent registration wins, its log is returned, so every caller shares one
        // instance per key.
        if (!_logs.TryAdd(LogKeyBuilder.GetKey(hostName, collectorSet.Name), log))
        {
            _logger?.Error( $"Failed to register performance collector [Name:'{collectorSet.Name}'] for host [Name:'{hostName}']");
            return GetLog(hostName, collectorSet.Name);
        }
       

        _logger?.Warn($"Performance collector [Name:'{collectorSet.Name}'] has been registered for host [Name:'{hostName}']");
      return log;
    }

    /// <summary>
    /// Return the registered log instance
    /// </summary>
    /// <param name="hostName"></param>
    /// <param name="collectorName"></param>
    /// <returns></returns>
    public IPerformanceLog GetLog(string hostName, string collectorName)
    {
        if (_logs.TryGetValue(LogKeyBuilder.GetKey(hostName, collectorName), out var log))
        {
            return log;
        }

        _logger?.Error($"Instance of log not found [host : '{hostName}', collector : '{collectorName}']");
        // log is null here, so an unknown pair returns null.
        return log;     
    }

    /// <summary>
    /// Connect to the storage engine.
    /// </summary>
    public void Connect()
    {
        // CreateDirectory does nothing if the root already exists.
        InitializeStorage();
        RescanLogsData();
    }

    /// <summary>
    /// Disconnect from storage engine.
    /// </summary>
    public void Disconnect()
    {
    }


    /// <summary>
    /// Get the log resource data for specified timeframe.
    /// </summary>
    /// <param name="host"></param>
    /// <param name="collector"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    /// <returns></returns>
    public IPerformanceLogResourceReader GetLogResourceData(string host, string collector, DateTime from, DateTime to = new DateTime())
    {
        return null;
    }

    /// <summary>
    ///  Intialize the log storage.
    /// </summary>
    private void InitializeStorage()
    {
        Directory.CreateDirectory(_storageRootPath);
    }


    private void CompactActualLogs()
    {
    }

    private void ProcessNotActualLogs()
    {
    }

    private void RescanLogsData()
    {
    }
}
