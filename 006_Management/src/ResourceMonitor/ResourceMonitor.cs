using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using NLog;
using LanroLia.Utils;
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.Configuration;
using Microsoft.Extensions.Configuration;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.DTO;

namespace LanroLia.PerformanceManagement.ResourceMonitor
{
  /// <summary>
  /// Represents the resources data provider.
  /// </summary>
  public abstract class ResourceMonitor: IResourcesDataProvider
  {
    /// <summary>
    /// Represents the time range.
    /// </summary>
    public class TimeRange
    {
      private DateTime  _fromUtc;
      private DateTime  _toUtc;

      /// <summary>
      /// Initialize instance of the class.
      /// </summary>
      public TimeRange ( DateTime fromUtc, DateTime toUtc )
      {
        _fromUtc = fromUtc;
        _toUtc = toUtc;
      }

      /// <summary>
      /// Gets earliest time of the range.
      /// </summary>
      public DateTime FromUtc
      {
        get { return _fromUtc; }
      }

      /// <summary>
      /// Gets latest time of the range.
      /// </summary>
      public DateTime ToUtc
      {
        get { return _toUtc; }
      }
    }

    /// <summary>
    /// 3000 seconds, so at most one requested restart per host and set every 50 minutes.
    /// </summary>
    private const int      RestartCollectorSetIntervalInSec = 3000;  // in seconds

    /// <summary>
    /// Guards _perfConfiguration, which each registration or check rebuilds right before using it.
    /// </summary>
    private readonly object           _syncObject = new object();
    /// <summary>
    /// Static, so it is shared by every monitor instance, and it also serves as its own lock. Keys
    /// have the form host\set. A null value marks a registration still in progress, and readers
    /// skip such entries.
    /// </summary>
    private static Dictionary<string, PerformanceMonitor>
                                      _registeredHosts = new Dictionary<string, PerformanceMonitor>();
    private PerformanceConfiguration  _perfConfiguration;
    private string                    _name;
    /// <summary>
    /// Per instance, holds the time of the last requested restart per host\set key, in local time.
    /// </summary>
    private Dictionary<string, DateTime>
                                      _collectorSetRestartedTime = new Dictionary<string, DateTime>();


    protected abstract List<string>   GetPerformanceCounters();
    protected abstract ILogger        Logger
    {
      get;
    }

    protected ResourceMonitor( string name, PerformanceConfiguration perfConfig = null )
    {
      _name = name;
    }

    /// <summary>
    /// Get last available data from aggregation database for specified counter names.
    /// </summary>
    /// <param name="resourceCounterNames">The resource counter names.</param>
    /// <param name="counterSetName">The collector set name.</param>
    /// <returns>Returns data resource monitor data.</returns>
    public List<ResourceEndpointData> GetLastData( IEnumerable<string> resourceCounterNames, string counterSetName = null )
    {
      // Without a set name, only the default set is read.
      const string  defLanroliaCollectorSetname = "lanrolia.perf";
      var           collectorSetName = counterSetName == null ? defLanroliaCollectorSetname : counterSetName;

      ResourceEndpointData[]  res;

      //-----------------------
      lock ( _registeredHosts )
      {
        Logger?.Info("Getting last available resource monitor data ...");
        // An empty registry gives an empty list. Entries still being registered and other sets are
        // left out below.
        if ( _registeredHosts.Count == 0 )
          return new List<ResourceEndpointData>();

        //
        res = _registeredHosts.Where( x => x.Value != null && GetCounterFromKey( x.Key ) == collectorSetName)
                              .Select( t => new ResourceEndpointData(
                                                                      GetHostFromKey( t.Key ),
                                                                      t.Value.GetLastSamples( resourceCounterNames )
                                                                    ) 
                                     ).ToArray();
        Logger?.Info($"Selected '{res?.Count()}' endpoint resources");
      }

      return res?.ToList();
    }

    /// <summary>
    /// Get last available data from aggregation database for specified counter name.
    /// </summary>
    /// <param name="resourceCounter">The resource counter name.</param>
    /// <param name="counterSetName">The collector set name.</param>
    /// <returns>Returns data resource monitor data.</returns>
    public List<ResourceEndpointData> GetLastData( string resourceCounter, string counterSetName = null )
    {
      return GetLastData( new List<string>() { resourceCounter }, counterSetName );
    }

    /// <summary>
    /// Select resource monitor data for period.
    /// </summary>
    /// <param name="resourceCounterName">The resource counter name.</param>
    /// <param name="fromUtc">The earliest date for selecting data.</param>
    /// <param name="toUtc">The latest date for selecting data.</param>
    /// <returns></returns>
    public List<ResourceEndpointData> SelectData( string resourceCounterName, DateTime fromUtc = default(DateTime), DateTime toUtc = default(DateTime) )
    {
      return DoSelectData( new List<string>() {resourceCounterName}, fromUtc, toUtc);
    }

    /// <summary>
    /// Select resource monitor data for period.
    /// </summary>
    /// <param name="fromUtc">The earliest date for selecting data.</param>
    /// <param name="toUtc">The latest date for selecting data.</param>
    /// <returns></returns>
    public List<ResourceEndpointData> SelectData( DateTime fromUtc, DateTime toUtc )
    {
      return DoSelectData( null, fromUtc, toUtc);
    }

    /// <summary>
    /// Select resource monitor data for period.
    /// </summary>
    /// <param name="resourceCounter">The resource counter.</param>
    /// <param name="fromUtc">The earliest date for selecting data.</param>
    /// <param name="toUtc">The latest date for selecting data.</param>    
    /// <param name="filterData">The function to filter data.</param>
    /// <returns></returns>
    public List<ResourceEndpointData> SelectData(   IEnumerable<string>                 resourceCounter,
                                                    DateTime                            fromUtc = default(DateTime), 
                                                    DateTime                            toUtc = default(DateTime), 
                                                    Func<PerformanceCounterEntry, bool> filterData = null )
    {
      return DoSelectData( resourceCounter, fromUtc, toUtc, filterData );
    }

    /// <summary>
    /// Updates the node state.
    /// Changes the node watching state.
    /// </summary>
    /// <param name="hostName">The host name or ip.</param>
    /// <param name="state">The state.</param>
    public void UpdateNodeState( string hostName, bool state )
    {
      Logman.Instance.SetNodeWatchingData( hostName, state );
    }

    /// <summary>
    /// Check and make valid data collector set for a perticular host.
    /// </summary>
    /// <param name="hostName">The host name.</param>
    /// <param name="hostDomain">The host domain.</param>
    /// <param name="hostAuthData">The host authenticate data.</param>
    public void CheckCollectorSet( string hostName, string hostDomain, AuthenticationData hostAuthData )
    {
      // Held across building and passing the configuration so a concurrent registration on this
      // instance cannot replace it in between.
      lock ( _syncObject )
      {
        InitializeDefaultPerformanceConfiguration();

        // True on the first check for a host, and afterwards at most once per
        // RestartCollectorSetIntervalInSec.
        var needRestartSet = IsNeedRestartCollectorSet( hostName, "lanrolia.perf" );

        Logman.Instance.CheckCollectorSet( _perfConfiguration?.Build( new PerformanceConfiguration.BuildConfigurationContext() { HostName = hostName } ), hostName, hostDomain, hostAuthData, needRestartSet );
      }
    }

    /// <summary>
    /// <para>Log manager finalization method.</para>
    /// </summary>
    public void Stop()
    {
      Logman.Instance.StopLogman();
    }

    /// <summary>
    /// Registers new host in resource monitor.
    /// </summary>
    /// <param name="hostName">The host name.</param>
    /// <param name="hostDomain">The host domain.</param>
    /// <param name="hostAuthData">The host authenticate data.</param>
    public virtual void RegisterHost( string hostName, string hostDomain, AuthenticationData hostAuthData )
    {
      lock ( _syncObject ) 
      {
        // Registers the default set with the counters of the derived monitor.
        RegisterDetachedHost( hostName, hostDomain, hostAuthData, "lanrolia.perf", GetPerformanceCounters() );
      }
    }

    /// <summary>
    /// Registers new host in resource monitor.
    /// </summary>
    /// <param name="hostNameInFQDN">The host name.</param>
    /// <param name="hostDomain">The host domain.</param>
    /// <param name="hostAuthData">The host authenticate data.</param>
    /// <param name="performanceSetName">The performance set name.</param>
    /// <param name="counters">The performance counters list.</param>
    public virtual void RegisterDetachedHost( string                hostNameInFQDN, 
                                              string                hostDomain, 
                                              AuthenticationData    hostAuthData, 
                                              string                performanceSetName,
                                              List<string>          counters )
    {
      // Steps run in this order: reserve the key with a null value under the registry lock, bind
      // and open the monitor outside that lock, then store it. A duplicate key throws before
      // anything is reserved, so the existing registration stays.
      Logger?.Info($"Registering data collector set [Name:'{performanceSetName}'] on the host [Name:'{hostNameInFQDN}'].[TBD]");
      // Add host to to list
      if ( string.IsNullOrEmpty( hostNameInFQDN ) )
        throw new ArgumentException($"Invalid host name provided [Name:'{hostNameInFQDN ?? "Undefined"}']");

      if ( string.IsNullOrEmpty( performanceSetName ) )
        throw new ArgumentException( $"Invalid data collector set provided [Name:'{performanceSetName ?? "Undefined"}']" );

      lock ( _registeredHosts )
      {
        string    key = CreateKey(hostNameInFQDN, performanceSetName);
        //
        if ( _registeredHosts.ContainsKey( key ) )
          throw  new InvalidOperationException( $"Data collector set [Name:'{performanceSetName}'] on the host [Name:'{hostNameInFQDN}'] is already registered in current resource monitor.[TBD]");

        // The null placeholder makes a parallel registration of the same key throw, and readers
        // skip it until the monitor is stored.
        _registeredHosts.Add( key, null );
      }

      try
      {
        // Slow bind and open calls run without the registry lock, so reads of other hosts are not
        // blocked meanwhile.
        lock ( _syncObject )
        {
          // Init config for a specified performance monitor
          InitializePerformanceConfiguration( performanceSetName, counters );

          // Prepare collector
          var collector = Logman.Instance.BindPerformanceCollector( _perfConfiguration?.Build( new PerformanceConfiguration.BuildConfigurationContext() { HostName = hostNameInFQDN } ), hostNameInFQDN, hostDomain, hostAuthData );

          lock ( _registeredHosts )
          {
            _registeredHosts[CreateKey( hostNameInFQDN, performanceSetName )] = Logman.Instance.OpenMonitor( hostNameInFQDN, collector );
          }
        }
      }
      catch
      {
        // The host is not registered: a later registration may try again
        lock ( _registeredHosts )
        {
          _registeredHosts.Remove( CreateKey( hostNameInFQDN, performanceSetName ) );
        }
        // Rethrows the original exception with its stack trace.
        throw;
      }

      // At this stage new resource host is registered on appropriate host.
      Logger?.Info($"Data collector set [Name:'{performanceSetName}'] on the host [Name:'{hostNameInFQDN}'] Host [Name:'{hostNameInFQDN}'] registered.[TBD]");
    }

    /// <summary>
    /// Unregisters host in resource monitor.
    /// </summary>
    /// <param name="hostName">The host name.</param>
    /// <param name="hostDomain">The host domain.</param>
    /// <param name="hostAuthData">The host authenticate data.</param>
    public  virtual void UnregisterHost( string hostName, string hostDomain, AuthenticationData hostAuthData )
    {
      UnregisterDetachedHost( hostName, hostDomain, "lanrolia.perf", hostAuthData );
    }

    /// <summary>
    /// Unregisters host in resource monitor.
    /// </summary>
    /// <param name="hostNameInFQDN">The host name.</param>
    /// <param name="hostDomain">The host domain.</param>
    /// <param name="performanceSetName">The performance set name.</param>
    /// <param name="hostAuthData">The host authenticate data.</param>
    public virtual void UnregisterDetachedHost(   string                hostNameInFQDN, 
                                                  string                hostDomain,
                                                  string                performanceSetName, 
                                                  AuthenticationData    hostAuthData )
    {
      Logger?.Info($"Unregistering data collector set [Name:'{performanceSetName}'] on the host [Name:'{hostNameInFQDN}'].[TBD]");
      lock ( _registeredHosts )
      {
        // Removing first means readers stop seeing the host. Removing an absent key does nothing,
        // and the collector is unbound either way.
        _registeredHosts.Remove( CreateKey( hostNameInFQDN, performanceSetName ) );
      }

      Logman.Instance.UnbindPerformanceCollector( performanceSetName, hostNameInFQDN, hostDomain, hostAuthData );
      Logger?.Info($"Data collector set [Name:'{performanceSetName}'] on the host [Name:'{hostNameInFQDN}'] Host [Name:'{hostNameInFQDN}'] unregistered.[TBD]");
    }

    /// <summary>
    /// Validate specified time range.
    /// </summary>
    /// <param name="fromUtc">The earliest time.</param>
    /// <param name="toUtc">The latest time.</param>
    public static void ValidateTimeRange( DateTime fromUtc, DateTime toUtc )
    {
      // DateTime.MaxValue as start means the last existing data and is only valid with MaxValue as
      // end. Equal start and end pass.
      if ( fromUtc == DateTime.MaxValue && toUtc != DateTime.MaxValue)
        throw new ArgumentException($"Invalid time range [From:'Last existing' To:'{toUtc.ToString()}']. This type of range is not supported!");

      if ( fromUtc > toUtc )
        throw new ArgumentException($"The 'Null' time range specified [From:'{fromUtc.ToString()}' To:'{toUtc.ToString()}'].");
    }

    /// <summary>
    /// Evaluation query time range.
    /// </summary>
    /// <param name="query">The performance query data.</param>
    /// <param name="samplerRangeType">Sample range type recognized.</param>
    /// <returns>Returns defined time range.</returns>
    public static TimeRange EvalTimeRange( DtoPerformanceDataQuery query, out EDataSamplingRange samplerRangeType )
    {
      // A null FromTimeUtc passes the negative check, because a lifted comparison with null is
      // false, and it maps to default(DateTime). A null ToTimeUtc maps to DateTime.MaxValue,
      // meaning up to the last data. MinValue and MaxValue ticks act like the now and last-date
      // tokens. Explicit ticks become UTC times.
      DateTime        curTimeUtc;
      DateTime        fromTimeUtc;
      DateTime        toTimeUtc;

      // Check params of query
      if ( query.FromTimeUtc < 0 )
      {
        throw new ArgumentException( $"Invalid  time value [FromUtc: '{query.FromTimeUtc}'] in query. Start time value can not be negative." );
      }

      if ( !TryParseSamplingRange( query.SamplingRange, out samplerRangeType ) )
        throw new ArgumentException( "Invalid sampling range [Value:'" + query.SamplingRange + "'] passed." );

      curTimeUtc = DateTime.UtcNow;

      // Eval start time
      if ( !query.FromTimeUtc.HasValue )
        fromTimeUtc = default(DateTime);
      else if ( query.FromTimeUtc == PerformanceDataQueryTokens.DateTimeNow || query.FromTimeUtc == DateTime.MinValue.Ticks )
        fromTimeUtc = curTimeUtc;
      else if ( query.FromTimeUtc == PerformanceDataQueryTokens.DateTimeLastDate || query.FromTimeUtc == DateTime.MaxValue.Ticks )
        fromTimeUtc = DateTime.MaxValue;
      else
        fromTimeUtc = new DateTime( query.FromTimeUtc.Value, DateTimeKind.Utc );

      // Eval end time
      if ( !query.ToTimeUtc.HasValue )
        toTimeUtc = DateTime.MaxValue;
      else if ( query.ToTimeUtc == PerformanceDataQueryTokens.DateTimeNow || query.ToTimeUtc == DateTime.MinValue.Ticks )
        toTimeUtc = curTimeUtc;
      else if ( query.ToTimeUtc == PerformanceDataQueryTokens.DateTimeLastDate || query.ToTimeUtc == DateTime.MaxValue.Ticks )
        toTimeUtc = DateTime.MaxValue;
      else if ( query.ToTimeUtc < 0 )
      {
        if ( fromTimeUtc == default(DateTime) )
          throw new ArgumentException("Invalid time value range. The 'StartTime' value is undefined.");

        // Negative end time counts sampling ranges back from the start time
        toTimeUtc = fromTimeUtc;
        // For example, ToTimeUtc -10 with SamplingMinute and SamplingFactor 5 gives a range from
        // 3000 seconds before the start up to the start. Only minute, hour and day work here;
        // other units make EvalSecondsInSamplingRange throw.
        fromTimeUtc = fromTimeUtc.Subtract( TimeSpan.FromSeconds( Math.Abs( query.ToTimeUtc.Value ) * ( EvalSecondsInSamplingRange(samplerRangeType) * query.SamplingFactor) ) );
      }
      else
        toTimeUtc = new DateTime( query.ToTimeUtc.Value, DateTimeKind.Utc );

      return new TimeRange( fromTimeUtc, toTimeUtc );
    }

    /// <summary>
    /// Evaluation query time range.
    /// </summary>
    /// <param name="query">The performance query data.</param>
    /// <returns>Returns defined time range.</returns>
    public static TimeRange EvalTimeRange( DtoPerformanceDataQuery query )
    {
      // Uses the same mapping as the overload above, but without parsing SamplingRange. A negative
      // end always counts minutes, and explicit ticks produce DateTimeKind.Unspecified rather than
      // UTC.
      DateTime        curTimeUtc;
      DateTime        fromTimeUtc;
      DateTime        toTimeUtc;

      // Check params of query
      if ( query.FromTimeUtc < 0 )
      {
        throw new ArgumentException( $"Invalid  time value [FromUtc: '{query.FromTimeUtc}'] in query. Start time value can not be negative." );
      }

      curTimeUtc = DateTime.UtcNow;

      // Eval start time
      if ( !query.FromTimeUtc.HasValue )
        fromTimeUtc = default(DateTime);
      else if ( query.FromTimeUtc == PerformanceDataQueryTokens.DateTimeNow || query.FromTimeUtc == DateTime.MinValue.Ticks )
        fromTimeUtc = curTimeUtc;
      else if ( query.FromTimeUtc == PerformanceDataQueryTokens.DateTimeLastDate || query.FromTimeUtc == DateTime.MaxValue.Ticks )
        fromTimeUtc = DateTime.MaxValue;
      else
        fromTimeUtc = new DateTime( query.FromTimeUtc.Value );

      // Eval end time
      if ( !query.ToTimeUtc.HasValue )
        toTimeUtc = DateTime.MaxValue;
      else if ( query.ToTimeUtc == PerformanceDataQueryTokens.DateTimeNow || query.ToTimeUtc == DateTime.MinValue.Ticks )
        toTimeUtc = curTimeUtc;
      else if ( query.ToTimeUtc == PerformanceDataQueryTokens.DateTimeLastDate || query.ToTimeUtc == DateTime.MaxValue.Ticks )
        toTimeUtc = DateTime.MaxValue;
      else if ( query.ToTimeUtc < 0 )
      {
        if ( fromTimeUtc == default(DateTime) )
          throw new ArgumentException("Invalid time value range. The 'StartTime' value is undefined.");

        // Negative end time counts minutes back from the start time
        toTimeUtc = fromTimeUtc;
        // For example, ToTimeUtc -30 with SamplingFactor 2 moves the start back 30 * 60 * 2 = 3600
        // seconds, which is one hour.
        fromTimeUtc = fromTimeUtc.Subtract( TimeSpan.FromSeconds( Math.Abs( query.ToTimeUtc.Value ) * ( EvalSecondsInSamplingRange(EDataSamplingRange.SamplingMinute) * query.SamplingFactor) ) );
      }
      else
        toTimeUtc = new DateTime( query.ToTimeUtc.Value );

      return new TimeRange( fromTimeUtc, toTimeUtc );
    }

    /// <summary>
    /// Evaluation the amount of seconds for the specified sampling range.
    /// </summary>
    /// <param name="samplingRange">The sampling range type.</param>
    /// <returns>Returns number of seconds in sampling range.</returns>
    public static long EvalSecondsInSamplingRange( EDataSamplingRange samplingRange )
    {
      // Only minute, hour and day have a length here; any other unit throws ArgumentException.
      switch( samplingRange )
      {
        case EDataSamplingRange.SamplingMinute :
          return 60;
        case EDataSamplingRange.SamplingHour :
          return 60 * 60;
        case EDataSamplingRange.SamplingDay :
          return 60 * 60 * 24;
        default:
          throw new ArgumentException($"Sampling range [Type:'{samplingRange.ToString()}'] not supported.");
      }
    }

    /// <summary>
    /// Evaluation the amount of seconds for the specified sampling range.
    /// </summary>
    /// <param name="strSamplingRange">The sampling range type.</param>
    /// <returns>Returns number of seconds in sampling range.</returns>
    public static long EvalSecondsInSamplingRange( string strSamplingRange )
    {
      // An unrecognised string gives 0, but a recognised unit without a length still throws.
      if ( !TryParseSamplingRange( strSamplingRange, out var samplingRange ) )
        return 0;

      return EvalSecondsInSamplingRange( samplingRange );
    }

    /// <summary>
    /// Parse string value to sampling range type.
    /// </summary>
    /// <param name="strSamplingRange">The string of sampling range.</param>
    /// <param name="samplingRange">The out paramter sampling range.</param>
    /// <returns>Returns boll value if sampling range is recognized coramter.</returns>
    public static bool TryParseSamplingRange( string strSamplingRange, out EDataSamplingRange samplingRange )
    {
      // Accepted forms, tried in order: an enum name, case-insensitive, with every "Enum"
      // substring removed; the words minute, hour and day in any case; or the number of a defined
      // enum value.
      samplingRange = EDataSamplingRange.SamplingNone;

      if ( string.IsNullOrEmpty( strSamplingRange ) )
        return false;

      // Enum.TryParse also accepts numbers that name no member, hence the IsDefined check.
      if (Enum.TryParse( strSamplingRange.Replace( "Enum", "" ), true, out samplingRange) && Enum.IsDefined( samplingRange ))
        return true;

      switch ( strSamplingRange.ToLower() )
      {
        case "minute" :
          samplingRange = EDataSamplingRange.SamplingMinute;
          break;
        case "hour" :
          samplingRange = EDataSamplingRange.SamplingHour;
          break;
        case "day" :
          samplingRange = EDataSamplingRange.SamplingDay;
          break;
      }

      if ( Enum.IsDefined( samplingRange ) )
        return true;

      // Check is it digital
      if ( !int.TryParse(strSamplingRange, out var intVal) )
        return false;

      if ( !Enum.IsDefined( typeof(EDataSamplingRange), intVal ) )
        return false;

      samplingRange = (EDataSamplingRange)intVal;

      return true;
    }

    /// <summary>
    /// <para>Initialize log managed for appropriate host.</para>
    /// </summary>
    /// <param name="configProvider">The configuration provider.</param>
    /// <param name="shareAction">The share action.</param>
    /// <param name="addUserAction">The add user action.</param>
    /// <param name="hostIp">The host ip.</param>
    public static void Initialize( IConfigurationRoot configProvider, ShareFolder shareAction, AddUser addUserAction, string hostIp )
    {
      // Configures the shared Logman instance that every monitor uses for binding, opening and
      // checking collectors.
      var logmanEnvConf = new Logman.LogmanEnvironmentConfigurator( shareAction, addUserAction, hostIp );

      Logman.Instance.Initialize( configProvider, logmanEnvConf );
    }

    protected virtual void InitializeDefaultPerformanceConfiguration()
    {
      InitializePerformanceConfiguration( "lanrolia.perf", GetPerformanceCounters() );
    }

    protected virtual void InitializePerformanceConfiguration( string performanceSetName, List<string> counters )
    {
      // Build configuration for performance collector.
      Logger?.Info("Build performance configuration ...");
      // Replaces the configuration of this instance. Callers hold _syncObject.
      _perfConfiguration = PerformanceConfiguration.CreateConfiguration( performanceSetName, counters );
      Logger?.Info("Performance configuration built");
    }

    /// <summary>
    /// Returns one entry per registered host of the default set, with samples from fromUtc to toUtc
    /// that pass filterData.
    /// </summary>
    private List<ResourceEndpointData> DoSelectData(    IEnumerable<string>                 resourceCounterNames, 
                                                        DateTime                            fromUtc, 
                                                        DateTime                            toUtc, 
                                                        Func<PerformanceCounterEntry, bool> filterData = null, 
                                                        string                              dataProviderName = null )
    {
      Logger?.Info("Select resource monitor data ...");

      ValidateTimeRange( fromUtc, toUtc );

      // An open end with no start, or with the last-existing start, returns the latest samples
      // instead of a range. filterData is applied to them afterwards.
      if ( toUtc == DateTime.MaxValue && (fromUtc == default(DateTime) || fromUtc == DateTime.MaxValue))
      {
        var lastData = GetLastData( resourceCounterNames );
        lastData.ForEach( d => d.PerformanceSamples = d.PerformanceSamples?.Where( smp => filterData == null || filterData( smp ) ) );
        return lastData;
      }

      lock ( _registeredHosts )
      {
        if ( _registeredHosts.Count == 0 )
        {
          Logger?.Warn("No registered hosts found to select resource monitor data");
          return new List<ResourceEndpointData>();
        }

        ResourceEndpointData[]
                      res = null;

        Logger?.Warn("Getting resource monitor data ...");
        // A pass-all filter saves null checks in the queries below. The Where calls are lazy, so
        // the filter runs when the caller enumerates the samples, after the lock is released.
        if ( filterData == null )
          filterData = rF => true;                    

        if ( string.IsNullOrEmpty( dataProviderName ) )
        {
          res = _registeredHosts.Where( x => x.Value != null && GetCounterFromKey( x.Key ) == "lanrolia.perf")
                                .Select( t => new ResourceEndpointData(
                                                                        GetHostFromKey( t.Key ),
                                                                        t.Value.GetSamples( resourceCounterNames, fromUtc, toUtc ).Where(smp => filterData( smp ))
                                                                      ) 
                                       ).ToArray();
        }
        else
        {
          // Select app. host
          var monitor = _registeredHosts.Where( tr => tr.Value != null && GetHostFromKey( tr.Key ).ToLowerInvariant() == dataProviderName.ToLowerInvariant() && GetCounterFromKey( tr.Key ) == "lanrolia.perf").FirstOrDefault().Value;

          // Host names match case-insensitively. An unknown host gives the default pair with a
          // null Value, so the result is one entry with null samples rather than an exception.
          res = new ResourceEndpointData[] { new ResourceEndpointData(    dataProviderName,
                                                                          monitor != null ? monitor.GetSamples( resourceCounterNames, fromUtc, toUtc ).Where( smp => filterData( smp ) ) : null ) 
                                           };
        }

        Logger?.Info($"Selected '{res?.Count()}' endpoint resources");
        return res?.ToList();
      }
    }

    /// <summary>
    /// Host and set names must not contain a backslash, because GetHostFromKey and
    /// GetCounterFromKey split on it.
    /// </summary>
    private string CreateKey( string hostName, string performanceCollectorName )
    {
      return $@"{hostName}\{performanceCollectorName}";
    }

    private string GetCounterFromKey( string key )
    {
      return key.Split( '\\' )[1];
    }

    private string GetHostFromKey( string key )
    {
      return key.Split( '\\' )[0];
    }

    /// <summary>
    /// Checks need to restart data collector set.
    /// </summary>
    /// <param name="hostName">The host name.</param>
    /// <param name="collectionSetName">The collection set name.</param>
    /// <returns></returns>
    private bool IsNeedRestartCollectorSet( string hostName, string collectionSetName )
    {
      // The first check for a key records the time and returns true. Later checks return true only
      // after more than RestartCollectorSetIntervalInSec has passed, and then record the new time.
      bool        ifNeedsRestart;
      DateTime    dtLastRestart;
      DateTime    dtCheckTime = DateTime.Now;
      string      key = CreateKey( hostName, collectionSetName );

      // Check if need rastart or not
      lock( _collectorSetRestartedTime )
      {
        if ( !_collectorSetRestartedTime.TryGetValue( key, out dtLastRestart ) )
        {
          _collectorSetRestartedTime.Add( key, dtCheckTime );
          ifNeedsRestart = true;
        }
        else
        {
          // For example, a last restart at 10:00 gives false until 10:50 and true only after that.
          ifNeedsRestart = dtLastRestart.AddSeconds( RestartCollectorSetIntervalInSec ) < dtCheckTime;
          if ( ifNeedsRestart )
            _collectorSetRestartedTime[key] = dtCheckTime; 
        }
      }

      Logger.Trace( $"Host [Name:'{hostName}'] Collection set [Name:'{collectionSetName}'] need restart : {ifNeedsRestart} " );

      return ifNeedsRestart;
    }
  }
}
