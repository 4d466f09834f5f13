/*
 * Turns raw performance counter entries into evenly spaced samples. DoSamplingData cuts a UTC
 * period into consecutive buckets through BuildSamplingRanges. That method first checks the
 * request with ValidateSamplingRange and then steps with GetNextSamplingRange. DoSamplingData then
 * averages each counter's values per bucket. DoGroupSampledData merges several entry sequences
 * into one entry per timestamp and counter, combining values with a sum or an average chosen at
 * construction. DoNormalizeSingleValueRange is a static helper that moves all entries onto one
 * shared timestamp, and the instance keeps only the sampling unit, factor and the two combining
 * functions set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanroLia.PerformanceManagement.CountersStore;

namespace LanroLia.PerformanceManagement
{
    public class PerformanceDataSampler
    {
        #region Constructor and Fields

        public const int DefaultDecimalPrecision = 4;
        public const int DefaultDecimalPrecisionForBigData = 2;

        /// <summary>
        /// Reduces one bucket's values in DoSamplingData by averaging them; a null or empty
        /// sequence yields 0 because DefaultIfEmpty supplies a single 0.
        /// </summary>
        private Func<IEnumerable<double>, double> _sampleFunction;

        /// <summary>
        /// Combines values sharing a timestamp and counter in DoGroupSampledData; it sums by
        /// default and averages when useAverageGroupFunc is true.
        /// </summary>
        private Func<IEnumerable<double>, double> _groupFunction;

        /// <summary>
        /// Unit and multiplier of each bucket in DoSamplingData; SamplingMinute with factor 5 gives
        /// five-minute buckets.
        /// </summary>
        private EDataSamplingRange _samplingRange;

        private int _samplingRangeFactor;

        private IEnumerable<string> _customGroups;

        public PerformanceDataSampler(EDataSamplingRange samplingRange = EDataSamplingRange.SamplingMinute,
            int samplingRangeFactor = 1,
            bool useAverageGroupFunc = false,
            IEnumerable<string> customGroups = null)
        {
            _samplingRange = samplingRange;
            _samplingRangeFactor = samplingRangeFactor;

            _sampleFunction = (t) => t?.DefaultIfEmpty().Average() ?? 0;
            _customGroups = customGroups;

            // Example: entries of 10 and 20 for one counter at one timestamp give 30 with the sum
            // and 15 with the average.
            if( useAverageGroupFunc )
            {
                _groupFunction = (t) => t?.DefaultIfEmpty().Average() ?? 0;
            }
            else
            {
                _groupFunction = (t) => t?.DefaultIfEmpty().Sum() ?? 0;
            }

            Initialize();
        }
        #endregion

        private void Initialize()
        {
        }

        /// <summary>
        /// Produces one entry for every pair of distinct timestamp and distinct (CounterId,
        /// CounterInstance) found across all inner sequences, so 3 timestamps and 2 counters yield
        /// 6 entries. Null inner sequences are skipped, and a null or fully null input returns an
        /// empty sequence.
        /// </summary>
        public IEnumerable<PerformanceCounterEntry> DoGroupSampledData(IEnumerable<IEnumerable<PerformanceCounterEntry>> data)
        {
            List<PerformanceCounterEntry> counterSampleList = null;
            if( data == null || data.Count() <= 0 )
            {
                return Enumerable.Empty<PerformanceCounterEntry>();
            }

            var nonEmptyRange = data.Where(rt => rt != null );
            if( nonEmptyRange.Count() == 0 )
            {
                return Enumerable.Empty<PerformanceCounterEntry>();
            }

            var selectedRecords = nonEmptyRange.SelectMany(d => d);
            // Counter groups are materialized because they are walked again for every timestamp;
            // the timestamp groups stay lazy and are rebuilt on each enumeration.
            var counterGroups = selectedRecords.GroupBy(r => (r.CounterId, r.CounterInstance)).ToList();
            var rangeTimeRanges = selectedRecords.GroupBy(d1 => d1.TimeStampUtc);

            if( rangeTimeRanges.Count() <= 0 )
            {
                return Enumerable.Empty<PerformanceCounterEntry>();
            }

            counterSampleList = new List<PerformanceCounterEntry>(rangeTimeRanges.Count());
            foreach( var timeRange in rangeTimeRanges )
            {
                foreach( var counterGroup in counterGroups )
                {
                    var counters = timeRange.Where(tr1 => tr1.CounterId == counterGroup.Key.CounterId 
                        && tr1.CounterInstance == counterGroup.Key.CounterInstance);

                    // When a counter has no entry at this timestamp, its first entry from any
                    // timestamp serves as the template, so every counter appears at every
                    // timestamp. The copy takes the group's timestamp.
                    var sample = PerformanceCounterEntry.Duplicate(counters.FirstOrDefault() ?? counterGroup.First(), timeRange.Key);
                    // HostName is cleared because the merged value can come from several input
                    // sequences.
                    sample.HostName = null;
                    // Entries flagged IsEmpty are left out, so they neither add 0 to a sum nor
                    // pull down an average.
                    var sampleValues = counters.Where(x => !x.IsEmpty).Select(tv => tv.Value).ToList();

                    if(sampleValues.Any())
                    {
                        sample.Value = _groupFunction.Invoke(sampleValues);
                        sample.IsEmpty = false;
                    }
                    else
                    {
                        // With no usable value the sample is kept, marked empty with value 0, so
                        // the timestamp-by-counter grid stays complete.
                        sample.Value = 0;
                        sample.IsEmpty = true;
                    }
                    

                    counterSampleList.Add(sample);
                }
            }

            // Values above 1 keep 2 decimals and the rest, including every negative value, keep 4.
            // For example, 3.14159 becomes 3.14 and 0.123456 becomes 0.1235; Math.Round rounds
            // midpoints to even.
            counterSampleList?.ForEach(perfData => perfData.Value = perfData.Value > 1 ? Math.Round(perfData.Value, DefaultDecimalPrecisionForBigData) : Math.Round(perfData.Value, DefaultDecimalPrecision));

            return counterSampleList;
        }

        /// <summary>
        /// Applies sampling data for the specified time range.
        /// </summary>
        /// <param name="samplingRate">
        /// How many additional samples will generated
        /// </param>
        public IEnumerable<PerformanceCounterEntry> DoSamplingData(DateTime fromUtc, DateTime toUtc, string fromNode, IEnumerable<PerformanceCounterEntry> data, int samplingRate = 1)
        {
            // Bucket boundaries come from the unit and factor given at construction; a reversed or
            // too long period throws here before any data is read.
            List<SamplingRateRangeInfo> samplingRangeList = BuildSamplingRanges(fromUtc, toUtc, new SamplingRange(_samplingRange, _samplingRangeFactor));

            List<PerformanceCounterEntry> sampledData = new List<PerformanceCounterEntry>(samplingRangeList.Count * samplingRate);
            // Distinct counter keys over all of data, so each bucket gets one entry per counter
            // even when that counter has no value in it.
            var counterInstanceInfo = data.GroupBy(r => (r.CounterId, r.CounterInstance)).Select(gr => gr.Key).ToList();

            // Just emphasize desired linear range
            var orderedDataRanges = samplingRangeList.Select(r1 => new Tuple<SamplingRateRangeInfo, IEnumerable<PerformanceCounterEntry>>(
                r1,
                data.Where(p1 => p1.TimeStampUtc >= r1.FromUtc && p1.TimeStampUtc <= r1.ToUtc).OrderBy(t => t.TimeStampUtc)));

            // Each bucket takes the entries whose timestamp lies within its inclusive
            // FromUtc..ToUtc bounds. Because BuildSamplingRanges ends each full bucket one tick
            // before the next begins, an entry falls into at most one bucket.
            if( orderedDataRanges.Count() > 0 )
            {
                foreach( var dataRangePair in orderedDataRanges )
                {
                    PerformanceCounterEntry sample = null;

                    foreach( var counterGroup in counterInstanceInfo )
                    {
                        var counters = dataRangePair.Item2.Where(pc => pc.CounterId == counterGroup.Item1 && pc.CounterInstance == counterGroup.Item2);

                        if( counters.Count() == 0 )
                        {
                            // A bucket with no entries for this counter yields an empty entry
                            // stamped at the bucket start.
                            sample = PerformanceCounterEntry.CreateEmpty(counterGroup.Item1, counterGroup.Item2, dataRangePair.Item1.FromUtc);
                        }
                        else
                        {
                            // The earliest entry in the bucket supplies the other fields, and its
                            // timestamp becomes the bucket start. Example: values 2, 4 and 9 in
                            // one bucket give 5.
                            sample = PerformanceCounterEntry.Duplicate(counters.First(), dataRangePair.Item1.FromUtc);
                            sample.Value = _sampleFunction.Invoke(counters.Select(p2 => p2.Value));
                        }

                        // Set from
                        sample.HostName = fromNode;
                        sampledData.Add(sample);
                    }
                }
            }

            // Ordered by bucket, then by counter key in order of first appearance in data.
            return sampledData;
        }

        /// <summary>
        /// Overwrites the TimeStampUtc of every entry in all non-null inner sequences with the
        /// latest timestamp among them, changing the entries in place, and returns the same outer
        /// sequence. Example: entries at 10:00:01 and 10:00:03 both end up at 10:00:03. Null or
        /// empty input is returned as is.
        /// </summary>
        public static IEnumerable<IEnumerable<PerformanceCounterEntry>> DoNormalizeSingleValueRange(IEnumerable<IEnumerable<PerformanceCounterEntry>> data)
        {
            if( data != null && data.Count() > 0)
            {
                var nonNullableRange = data.Where(rt => rt != null);
                if( nonNullableRange.Count() > 0 )
                {
                    var rangeValues = nonNullableRange.SelectMany(rd => rd);
                    if( rangeValues.Count() > 0 )
                    {
                        var minTimeValue = rangeValues.Max(r => r.TimeStampUtc);

                        foreach( var range in rangeValues )
                        {
                            range.TimeStampUtc = minTimeValue;
                        }
                    }
                }
            }

            return data;
        }

        

        /// <summary>
        /// One bucket, with both bounds inclusive.
        /// </summary>
        public class SamplingRateRangeInfo
        {
            public DateTime FromUtc;

            public DateTime ToUtc;

            public SamplingRateRangeInfo(DateTime fromUtc, DateTime toUtc)
            {
                FromUtc = fromUtc;
                ToUtc = toUtc;
            }
        }

        /// <summary>
        /// Bucket unit plus multiplier, handed from the instance fields to BuildSamplingRanges.
        /// </summary>
        public class SamplingRange
        {
            public EDataSamplingRange Range = EDataSamplingRange.SamplingNone;

            public int RangeFactor = 1;

            public SamplingRange(EDataSamplingRange range, int rangeFactor)
            {
                Range = range;
                RangeFactor = rangeFactor;
            }
        }

        /// <summary>
        /// Returns consecutive, non-overlapping buckets covering the requested period. Every bucket
        /// but the last is exactly one step long, and the last runs to requestedToUtc and is at
        /// most one step long.
        /// </summary>
        private static List<SamplingRateRangeInfo> BuildSamplingRanges(DateTime requestedFromUtc, DateTime requestedToUtc, SamplingRange samplingRange)
        {
            ValidateSamplingRange(requestedFromUtc, requestedToUtc, samplingRange);

            List<SamplingRateRangeInfo> timeRangeList = new List<SamplingRateRangeInfo>();
            if(samplingRange.Range == EDataSamplingRange.SamplingMinute)
            {
                // Minute buckets start on whole minutes, so seconds and fractions are dropped from
                // both ends. This runs after validation, so 10:00:10 to 10:00:50 passes the check
                // and collapses to a single bucket from 10:00 to 10:00.
                requestedFromUtc = new DateTime(requestedFromUtc.Year, requestedFromUtc.Month, requestedFromUtc.Day, requestedFromUtc.Hour, requestedFromUtc.Minute, 0, DateTimeKind.Utc);
                requestedToUtc = new DateTime(requestedToUtc.Year, requestedToUtc.Month, requestedToUtc.Day, requestedToUtc.Hour, requestedToUtc.Minute, 0, DateTimeKind.Utc);
            }

            long fromTicks = requestedFromUtc.Ticks, toTicks = requestedToUtc.Ticks;
            while (fromTicks < toTicks)
            {
                long nextRangeTicks = GetNextSamplingRange(fromTicks, samplingRange);
                // A step that would reach or pass the end is not added here; the remainder becomes
                // the final bucket below.
                if (nextRangeTicks >= requestedToUtc.Ticks)
                {
                    break;
                }

                // Full buckets end one tick before the next one starts.
                timeRangeList.Add(new SamplingRateRangeInfo(new DateTime(fromTicks, DateTimeKind.Utc), new DateTime(nextRangeTicks - 1, DateTimeKind.Utc)));
                fromTicks = nextRangeTicks;
            }

            // Example with minutes, factor 1, 10:00:30 to 10:03:10: truncation gives 10:00 to
            // 10:03. The loop adds the 10:00 and 10:01 buckets and breaks when the next step
            // reaches 10:03. The final bucket is then 10:02 to 10:03 inclusive. With no full
            // bucket, the final one starts at requestedFromUtc.
            var lastRangeFromUtc = timeRangeList.Count > 0 ? timeRangeList[timeRangeList.Count - 1].ToUtc.AddTicks(1) : requestedFromUtc;
            timeRangeList.Add(new SamplingRateRangeInfo(lastRangeFromUtc, requestedToUtc));

            return timeRangeList;
        }

        /// <summary>
        /// Advances by RangeFactor calendar units, so day and month steps follow real calendar
        /// lengths. Only the five listed units are handled, and ValidateSamplingRange rejects any
        /// other value before this is reached.
        /// </summary>
        private static long GetNextSamplingRange(long fromTicks, SamplingRange samplingRange)
        {
            switch (samplingRange.Range)
            {
                case EDataSamplingRange.SamplingDay:
                    {
                        return (new DateTime(fromTicks, DateTimeKind.Utc)).AddDays(samplingRange.RangeFactor).Ticks;
                    }

                case EDataSamplingRange.SamplingHour:
                    {
                        return (new DateTime(fromTicks, DateTimeKind.Utc)).AddHours(samplingRange.RangeFactor).Ticks;
                    }

                case EDataSamplingRange.SamplingMinute:
                    {
                        return (new DateTime(fromTicks, DateTimeKind.Utc)).AddMinutes(samplingRange.RangeFactor).Ticks;
                    }

                case EDataSamplingRange.SamplingMonth:
                    {
                        return (new DateTime(fromTicks, DateTimeKind.Utc)).AddMonths(samplingRange.RangeFactor).Ticks;
                    }

                case EDataSamplingRange.SamplingSecond:
                    {
                        return (new DateTime(fromTicks, DateTimeKind.Utc)).AddSeconds(samplingRange.RangeFactor).Ticks;
                    }
            }

            return fromTicks;
        }

        /// <summary>
        /// Rejects an empty or reversed period and caps the estimated bucket count per unit: 1440
        /// minutes, 8760 hours, 365 days, 120 months or 3600 seconds.
        /// </summary>
        private static void ValidateSamplingRange(DateTime requestedFromUtc, DateTime requestedToUtc, SamplingRange samplingRange)
        {
            if (requestedFromUtc >= requestedToUtc)
            {
                throw new ArgumentException($"requestedFromUtc larger than or equal to requestedToUtc.", nameof(requestedFromUtc));
            }

            int maxSamples = 0;
            double secondsInRange = 1;

            switch (samplingRange.Range)
            {
                case EDataSamplingRange.SamplingMinute:
                    {
                        maxSamples = 24 * 60;
                        secondsInRange = 60;
                        break;
                    }
                case EDataSamplingRange.SamplingHour:
                    {
                        maxSamples = 24 * 365;
                        secondsInRange = 3600;
                        break;
                    }
                case EDataSamplingRange.SamplingDay:
                    {
                        maxSamples = 365;
                        secondsInRange = 86400;
                        break;
                    }
                case EDataSamplingRange.SamplingMonth:
                    {
                        maxSamples = 120;
                        // Months are estimated as 30 days of 86400 seconds.
                        secondsInRange = 2592000;
                        break;
                    }
                case EDataSamplingRange.SamplingSecond:
                    {
                        // secondsInRange stays 1 for seconds.
                        maxSamples = 60 * 60;
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException(nameof(samplingRange.Range), samplingRange.Range, $"Unknown enum value of the type: '{typeof(EDataSamplingRange)}'.");
                    }
            }

            TimeSpan timeSpan = requestedToUtc - requestedFromUtc;
            // The estimate is total seconds divided by the factor and the unit length, rounded by
            // Convert.ToInt64. Two days in minutes with factor 1 gives 172800 / 60 = 2880, which
            // is over 1440, so it throws; with factor 2 it gives 1440 and passes. A factor of 0
            // makes the quotient infinite, which Convert.ToInt64 rejects with an
            // OverflowException.
            long estimatedNoOfEntries = Convert.ToInt64((timeSpan.TotalSeconds / samplingRange.RangeFactor / secondsInRange));

            if(estimatedNoOfEntries > maxSamples)
            {
                throw new ArgumentException("Time range is too large. Truncate the time range or use another sampling range.");
            }
        }
    }
}
