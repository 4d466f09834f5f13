/*
 * Turns stored counter entries into a column-oriented node DTO. Each distinct (counter id,
 * instance, host) key becomes one header column, and each distinct timestamp becomes one row whose
 * array holds each column's value at that column's index. HasData treats a row as holding data
 * only when its values sum above zero. ToDto names columns through the registry it is given, or
 * through the Logman singleton's registry when none is passed.
 */
using LanroLia.PerformanceManagement.CountersStore;
using LanroLia.PerformanceManagement.DTO;
using LanroLia.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using LanroLia.PerformanceManagement.Extensions;

namespace LanroLia.PerformanceManagement.Extensions
{
    public static class PerformanceDtoExtension
    {
        public static bool HasData(this DtoPerformanceRecord recordToCheck)
        {
            if (recordToCheck == null)
                return false;
            
            // Sum skips null slots; a null Data array makes the comparison null, which is false,
            // and so does a row whose values sum to zero or less.
            return recordToCheck.Data?.Sum() > 0;
        }

        public static DtoNodePerformance ToDto(this IEnumerable<PerformanceCounterEntry> performanceData, string nodeName, IPerformanceCountersRegistry countersRegistry = null)
        {
            // Empty input yields only the node name, with no time range, header or rows.
            if (performanceData.Count() == 0)
                return new DtoNodePerformance { NodeName = nodeName };
            
            if (countersRegistry == null)
                countersRegistry = Singleton<Logman>.Instance.GetPerformanceCountersRegistry();

            // Group by CounterId, CounterInstance, and Host Name
            var counterGroups = performanceData
                .GroupBy(c1 => (c1.CounterId, c1.CounterInstance, c1.HostName))
                .ToList();

            // Set indexes for every counter 
            var maxCounterIndex = 0;

            // DataIndex comes from maxCounterIndex++ as ToList runs the Select, so three groups
            // get columns 0, 1 and 2 in group order.
            var ret = new DtoNodePerformance
            {
                NodeName = nodeName,

                TimeRange = new DtoPerformanceTimeRange
                {
                    StartTimeUtc = performanceData.Min(item => item.TimeStampUtc).ToUnixTimeSeconds(),
                    EndTimeUtc = performanceData.Max(item => item.TimeStampUtc).ToUnixTimeSeconds()
                },

                DataHeader = counterGroups?.Select(gr => new DtoPerformanceDataColumnInfo
                {
                     Name = countersRegistry?.GetPerformanceCounterName(gr.Key.CounterId),
                     Context = gr.Key.CounterInstance ?? "",
                     DataIndex = maxCounterIndex++,
                     Node = gr.Key.HostName,
                     ValuesRange = new DtoPerformanceValuesRange
                     {
                         MaxValue = gr.Max(grItem => grItem.Value),
                         MinValue = gr.Min(grItem => grItem.Value)
                     }
                }).ToList()
            };

            // Map counter index
            if (counterGroups.Count > 0)
            {
                // Restarting at zero and walking the same group list gives every key the index its
                // header column got; afterwards maxCounterIndex equals the group count and sizes
                // each row array.
                maxCounterIndex = 0;
                var counterKeys = counterGroups
                    .ToDictionary(c2 => $"{c2.Key.CounterId}-{c2.Key.CounterInstance}-{c2.Key.HostName}", c2 => maxCounterIndex++);
                
                ret.Data = performanceData
                    .GroupBy(t => t.TimeStampUtc)
                    .OrderBy(gr1 => gr1.Key)  // order by time stamp
                    .Select(gr1 =>
                    {
                        var record = new DtoPerformanceRecord
                        {
                            TimeStampUtc = gr1.Key.ToUnixTimeSeconds(),
                            Data = new double?[maxCounterIndex]
                        };

                        foreach (var item in gr1)
                        {
                            // Empty entries and keys absent at this timestamp stay null; two
                            // entries with the same key and timestamp leave the later one's value.
                            record.Data[counterKeys[$"{item.CounterId}-{item.CounterInstance}-{item.HostName}"]] = item.IsEmpty? default(double?): item.Value;
                        }
                        return record;
                    }).ToList();
            }
            return ret;
        }
    }
}
