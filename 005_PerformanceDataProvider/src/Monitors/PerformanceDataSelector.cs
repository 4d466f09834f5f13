/*
 * Turns raw typed metrics into per-host lists of counter entries. SelectData groups metrics by
 * host and, when a tag selector is given, also by tag within each host. Each group runs through
 * every counter: gauges emit one entry per metric, while other counters emit per-second rates
 * between consecutive metrics. The counter instance stamped on each entry lives in a field that
 * tag grouping overwrites, so entries must be created while that field still holds the current
 * tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanroLia.Performance.Client.DTO;
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.ResourceMonitor;
using LanroLia.Utils;

#nullable enable

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Monitors;

internal sealed class PerformanceDataSelector<T>
    where T : DtoMetricBase
{
    private readonly IEnumerable<T> _rawMetrics;
    /// <summary>
    /// This field is not readonly because SelectDataByHostAndTag replaces it with each tag key, and
    /// afterwards it keeps the last tag.
    /// </summary>
    private string _counterInstance;
    private readonly CounterBase<T>[] _counters;
    private readonly Func<T, string> _hostSelector;
    private readonly Func<T, string>? _tagSelector;

    public PerformanceDataSelector(IEnumerable<T> rawMetrics, string counterInstance, CounterBase[] counters,
        Func<T, string> hostSelector, Func<T, string>? tagSelector = null)
    {
        _rawMetrics = rawMetrics;
        // ToArray enumerates the Cast at once, so any counter that is not a CounterBase<T> fails
        // here with InvalidCastException.
        _counters = counters.Cast<CounterBase<T>>().ToArray();
        _hostSelector = hostSelector;
        _tagSelector = tagSelector;
        _counterInstance = counterInstance;
    }

    public List<ResourceEndpointData> SelectData()
    {
        var endpointData = new List<ResourceEndpointData>();

        if (_tagSelector == null)
        {
            SelectDataByHost(endpointData);
        }
        else
        {
            SelectDataByHostAndTag(endpointData);
        }

        return endpointData;
    }

    private void SelectDataByHost(List<ResourceEndpointData> endpointData)
    {
        var rawDataGroups = _rawMetrics.GroupBy(_hostSelector).Where(i => i.Any());

        foreach (var hostDataGroup in rawDataGroups)
        {
            var counterData = new List<PerformanceCounterEntry>();

            ProcessRawDataByCounters(hostDataGroup.Key, hostDataGroup, counterData);

            endpointData.Add(new ResourceEndpointData
            {
                ProviderName = hostDataGroup.Key,
                PerformanceSamples = counterData
            });
        }
    }

    private void SelectDataByHostAndTag(List<ResourceEndpointData> endpointData)
    {
        var rawDataGroups = _rawMetrics.GroupBy(_hostSelector).Where(i => i.Any());

        foreach (var hostDataGroup in rawDataGroups)
        {
            var counterData = new List<PerformanceCounterEntry>();

            foreach (var hostTagDataGroup in hostDataGroup.GroupBy(_tagSelector!).Where(i => i.Any()))
            {
                // The tag is set before processing because AddRange drains the lazy iterators
                // immediately, so each entry takes this tag rather than the last one.
                _counterInstance = hostTagDataGroup.Key;
                ProcessRawDataByCounters(hostDataGroup.Key, hostTagDataGroup, counterData);
            }

            endpointData.Add(new ResourceEndpointData
            {
                ProviderName = hostDataGroup.Key,
                PerformanceSamples = counterData
            });
        }
    }

    private void ProcessRawDataByCounters(string hostName, IEnumerable<T> metrics, List<PerformanceCounterEntry> counterData)
    {
        foreach (var ci in _counters)
        {
            // Any metric type other than Gauge is treated as a cumulative counter and turned into
            // a rate.
            if (ci.MetricType == MetricType.Gauge)
            {
                counterData.AddRange(SelectDataFromGaugeMetrics(hostName, metrics, ci));
            }
            else
            {
                counterData.AddRange(SelectDataFromCounterMetrics(hostName, metrics, ci));
            }
        }
    }

    private IEnumerable<PerformanceCounterEntry> SelectDataFromGaugeMetrics(string hostName, IEnumerable<T> metrics, CounterBase<T> counter)
    {
        foreach (var metric in metrics)
        {
            var value = counter.GetValue(metric);

            yield return CreateCounterEntry(hostName, counter, metric.Timestamp, value);
        }
    }

    private IEnumerable<PerformanceCounterEntry> SelectDataFromCounterMetrics(string hostName, IEnumerable<T> metrics, CounterBase<T> counter)
    {
        // Metrics are used in the order given and are not sorted here. The first one only serves
        // as the baseline and yields no entry. First throws on an empty sequence, but the grouping
        // callers only pass non-empty groups.
        var lastMetric = metrics.First();

        foreach (var metric in metrics.Skip(1))
        {
            var value = counter.GetValue(metric) - counter.GetValue(lastMetric);
            var timestamp = metric.Timestamp;
            var elapsed = timestamp - lastMetric.Timestamp;

            lastMetric = metric;

            // A pair with zero or negative elapsed time, or with a falling value such as after a
            // reset, is skipped. lastMetric has already moved on by then, so the next delta starts
            // from the new value. For example, 100 at t=10 then 160 at t=13 gives 20 per second,
            // stamped at t=13.
            if (elapsed > 0 && value >= 0)
            {
                value /= elapsed; // normalize
                yield return CreateCounterEntry(hostName, counter, timestamp, value);
            }
        }
    }

    private PerformanceCounterEntry CreateCounterEntry(string hostName, CounterBase counter, long timestamp, double value)
    {
        // CounterInstance comes from the field's current value, not from a parameter.
        return new PerformanceCounterEntry
        {
            HostName = hostName,
            CounterId = counter.Id,
            CounterName = counter.Name,
            CounterInstance = _counterInstance,
            TimeStampUtc = timestamp.ParseUnixTimeSeconds(),
            Value = value
        };
    }
}
