using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LanroLia.PerformanceManagement.Configuration.Counters;

namespace LanroLia.PerformanceManagement.LogsManagement.Store;

/// <summary>
/// The class represents the counter path resolver. The class resolve the counter path for counter by its system id in log file.
/// <remarks>The  current performance logs does not carry the full name of the counter, otherwise it carries only system counter id</remarks>
/// </summary>
internal class PerformanceLogCounterNameResolver : IPerformanceLogCounterNameResolver
{
    /// <summary>
    /// List of counter names that has been collected
    /// <remarks>Obtained from settings</remarks>
    /// </summary>
    private Collection<PerformanceCounter> _counters;

    /// <summary>
    /// Initialize a new instance of the class.
    /// </summary>
    public PerformanceLogCounterNameResolver()
    {
        // Starts empty, so every lookup returns null until counters are registered.
        _counters = new Collection<PerformanceCounter>();
    }
   
    /// <summary>
    /// Register the counter collection using by the contextual performance collector .
    /// </summary>
    /// <param name="useCounters"></param>
    public void RegisterCounters(IEnumerable<string> useCounters)
    {
        // A null list leaves the resolver empty; lookups then return null.
        if (useCounters == null)
        {
            return;
        }

        foreach (var ucounter in useCounters)
        {
            // The order of registration sets the index later passed to GetSystemCounter.
            _counters.Add(PerformanceCounter.ParseFullCounterName(ucounter));
        }
    }

    /// <summary>
    /// Return a system counter name by index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public virtual PerformanceCounter GetSystemCounter(int index)
    {
        return GetCounter(index);
    }

    /// <summary>
    /// Return a new instance of counter with specified index.
    /// </summary>
    /// <param name="counterIndex"></param>
    /// <returns></returns>
    private PerformanceCounter GetCounter(int counterIndex)
    {
        // An index past the registered counters returns null instead of throwing.
        if (_counters.Count <= counterIndex) return null;

        return _counters.ElementAt(counterIndex);
    }
}
