/*
 * Serves per-node performance tables for four resource groups (network, cpu, memory and disk),
 * each backed by its own monitor built over the shared metric store at construction. Query
 * validates the group name and asks that group's monitor for raw counter entries. BuildDto then
 * pivots those entries into a header of columns plus time-ordered rows, and GetCounters supplies
 * the counter definitions that name the columns. Beyond the monitor map, which is filled once and
 * then only read, the instance keeps no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.DTO;
using LanroLia.PerformanceManagement.ResourceMonitor;
using LanroLia.Platform.Plugin.PerformanceDataProvider.Utils;
using LanroLia.Utils;

#nullable enable

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors;

public sealed class HostResourceMonitor
{
    private readonly IMetricStore _metricStore;
    /// <summary>
    /// Keys compare case-insensitively, so "CPU" and "cpu" reach the same monitor, and Add in
    /// InitializeResourceMonitors throws on a repeated key.
    /// </summary>
    private readonly Dictionary<string, ResourceMonitorBase> _monitorUnits = new(StringComparer.InvariantCultureIgnoreCase);

    public HostResourceMonitor(IMetricStore metricStore)
    {
        _metricStore = metricStore ?? throw new ArgumentNullException(nameof(metricStore));
        InitializeResourceMonitors(metricStore);
    }

    public static class ResourceGroupTypes
    {
        public const string Memory = "memory";
        public const string Disk = "disk";
        public const string Cpu = "cpu";
        public const string Network = "network";
    }

    public DtoNodePerformance Query(string nodeName, string resourceGroup, DtoPerformanceDataQuery query)
    {
        ValidateResourceGroup(resourceGroup);

        var nodePerformance = BuildDto(nodeName,
            _monitorUnits[resourceGroup].Query(query),
            GetCounters(resourceGroup));

        // When there are at least two rows and the last row's non-null values sum to zero or less,
        // the last row takes the values of the row before it; an all-null row counts too, since
        // Sum skips nulls. For example, rows [5,3] then [0,null] end up as [5,3] and [5,3].
        if (nodePerformance.Data.Count > 1)
        {
            var previousRecord = nodePerformance.Data[nodePerformance.Data.Count - 2];
            var lastRecord = nodePerformance.Data[nodePerformance.Data.Count - 1];

            if (lastRecord.Data.Sum() <= 0)
            {
                // The array is assigned rather than copied, so afterwards both rows share one
                // array.
                lastRecord.Data = previousRecord.Data;
            }
        }

        return nodePerformance;
    }

    public CounterBase[] GetCounters(string resourceGroup)
    {
        ValidateResourceGroup(resourceGroup);
        return _monitorUnits[resourceGroup].GetCounters();
    }

    private void InitializeResourceMonitors(IMetricStore metricStore)
    {
        _monitorUnits.Add(ResourceGroupTypes.Network, new NetworkResourceMonitor(metricStore));
        _monitorUnits.Add(ResourceGroupTypes.Cpu, new CpuResourceMonitor(metricStore));
        _monitorUnits.Add(ResourceGroupTypes.Memory, new MemoryResourceMonitor(metricStore));
        _monitorUnits.Add(ResourceGroupTypes.Disk, new DiskResourceMonitor(metricStore));
    }

    /// <summary>
    /// Rejects null or empty names and names missing from the map. It returns nothing, so callers
    /// index the map with the original string, which still resolves because the comparer ignores
    /// case.
    /// </summary>
    private void ValidateResourceGroup(string resourceGroup)
    {
        if (String.IsNullOrEmpty(resourceGroup))
        {
            throw new ArgumentException("Undefined resource id passed.");
        }

        var internalResourceGroupName = resourceGroup.ToLowerInvariant();

        if (!_monitorUnits.ContainsKey(internalResourceGroupName))
        {
            throw new ArgumentException($"Resource group [Name:'{resourceGroup}'] not found.");
        }
    }

    private static DtoNodePerformance BuildDto(string nodeName, IEnumerable<PerformanceCounterEntry> performanceData, CounterBase[] counters)
    {
        // Counters come from the same monitor as the data, and an empty set fails even when there
        // is no data.
        if (counters == null || counters.Length == 0)
        {
            throw new InvalidOperationException("At least one counter must be specified.");
        }

        if (!performanceData.Any())
        {
            // With no entries the DTO carries only the node name, with no time range, header or
            // rows.
            return new DtoNodePerformance { NodeName = nodeName };
        }

        // Each distinct (counter id, instance, host) triple becomes one column, in first-seen
        // order; for example, two counters on two hosts give four columns with DataIndex 0 to 3.
        var counterGroups = performanceData
            .GroupBy(c1 => ValueTuple.Create(c1.CounterId, c1.CounterInstance, c1.HostName))
            .ToList();

        int columnIndex = 0;
        var dataIndexes = new Dictionary<(int, string, string), int>();

        var dto = new DtoNodePerformance
        {
            NodeName = nodeName,
            TimeRange = new DtoPerformanceTimeRange
            {
                StartTimeUtc = performanceData.Min(item => item.TimeStampUtc).ToUnixTimeSeconds(),
                EndTimeUtc = performanceData.Max(item => item.TimeStampUtc).ToUnixTimeSeconds()
            }
        };

        // Data header
        foreach (var counterGroup in counterGroups)
        {
            // First throws if an entry's counter id has no matching definition.
            var counter = counters.First(i => i.Id == counterGroup.Key.Item1);

            dto.DataHeader.Add(new DtoPerformanceDataColumnInfo
            {
                Name = counter.Name,
                Context = counterGroup.Key.Item2,
                Node = counterGroup.Key.Item3,
                DataIndex = columnIndex,
                ValuesRange = new DtoPerformanceValuesRange
                {
                    MinValue = counterGroup.Min(i => i.Value),
                    MaxValue = counterGroup.Max(i => i.Value),
                }
            });

            dataIndexes.Add(counterGroup.Key, columnIndex++);
        }

        // Data rows
        var datapoints = performanceData.GroupBy(i => i.TimeStampUtc).OrderBy(i => i.Key);
        // Each distinct timestamp becomes one row, oldest first, with a cell for every column; a
        // column with no entry at that time stays null.
        foreach (var rowGroup in datapoints)
        {
            var row = new DtoPerformanceRecord
            {
                Data = new double?[counterGroups.Count],
                TimeStampUtc = rowGroup.Key.ToUnixTimeSeconds()
            };

            foreach (var counter in rowGroup)
            {
                var idx = dataIndexes[(counter.CounterId, counter.CounterInstance, counter.HostName)];
                // An entry flagged IsEmpty becomes null rather than its Value.
                row.Data[idx] = counter.IsEmpty ? null : counter.Value;
            }

            dto.Data.Add(row);
        }

        return dto;
    }
}
