/*
 * Data shapes for performance figures: a query naming counters, a resource, optional time bounds
 * and sampling settings, and a per-node result holding a time range, column descriptions with
 * min/max value ranges, and timestamped records of values. Most classes are plain public fields,
 * and several carry DataContract attributes for serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using LanroLia.DTO;

namespace LanroLia.PerformanceManagement.DTO
{
    public class DtoNodePerformance : DtoBase
    {
        public string NodeName;
        /// <summary>
        /// TimeRange, DataHeader and Data start as empty objects, so a new result can be filled
        /// without null checks.
        /// </summary>
        public DtoPerformanceTimeRange TimeRange = new();
        public List<DtoPerformanceDataColumnInfo> DataHeader = new();
        public List<DtoPerformanceRecord> Data = new();
    }

    [Serializable]
    [DataContract]
    public class DtoPerformanceDataColumnInfo
    {
        [DataMember]
        public string Name;
        [DataMember]
        public int DataIndex;
        [DataMember]
        public string Context = "";
        [DataMember]
        public string Node = "";

        [DataMember]
        public DtoPerformanceValuesRange ValuesRange = new();
    }

    public class DtoPerformanceDataQuery : DtoBase
    {
        public string[] CounterNames;
        public string ResourceName;
        public long? FromTimeUtc;
        public long? ToTimeUtc;
        public string SamplingRange;
        /// <summary>
        /// SamplingFactor defaults to 1, not 0, when a query leaves it unset.
        /// </summary>
        public int SamplingFactor = 1;
    }

    [Serializable]
    [DataContract]
    public class DtoPerformanceNumbersRange
    {
        [DataMember]
        public double MaxValue = 0.0;
        [DataMember]
        public double MinValue = 0.0;
    }

    public class DtoPerformanceRecord
    {
        public long TimeStampUtc;
        /// <summary>
        /// Data starts null, and its entries are nullable, so a record can leave individual values
        /// unset.
        /// </summary>
        public double?[] Data = null;
    }

    [Serializable]
    [DataContract]
    public class DtoPerformanceTimeRange
    {
        [DataMember]
        public long StartTimeUtc;

        [DataMember]
        public long EndTimeUtc;
    }

    public class DtoPerformanceValuesRange
    {
        public double MaxValue = 0.0;
        public double MinValue = 0.0;
    }

    public static class PerformanceDataQueryTokens
    {
        /// <summary>
        /// These constants are declared as long, the same type as the query's time fields.
        /// </summary>
        public const long DateTimeNow = 1;
        public const long DateTimeLastDate = 2;
    }
}
