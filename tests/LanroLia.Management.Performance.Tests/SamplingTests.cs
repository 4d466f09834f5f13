/*
 * Checks PerformanceDataSampler in three ways. It splits one series into time buckets of the
 * sampling range times the factor and averages each bucket. It groups several hosts' series into
 * one by sum or average, leaving out empty or missing samples. It refuses bad ranges.
 */
using System;
using System.Linq;
using LanroLia.PerformanceManagement.CountersStore;
using Xunit;

namespace LanroLia.PerformanceManagement.Tests
{
    public class SamplingTests
    {
        private static readonly DateTime From = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private static PerformanceCounterEntry Entry(DateTime time, double value, string host = "host1", bool empty = false, int counterId = 7) =>
            new PerformanceCounterEntry { CounterId = counterId, CounterInstance = "_total", TimeStampUtc = time, Value = value, HostName = host, IsEmpty = empty };

        /// <summary>
        /// Moves From by count units of the range; any other range, including months, adds months.
        /// </summary>
        private static DateTime Add(EDataSamplingRange range, int count) => range switch
        {
            EDataSamplingRange.SamplingSecond => From.AddSeconds(count),
            EDataSamplingRange.SamplingMinute => From.AddMinutes(count),
            EDataSamplingRange.SamplingHour => From.AddHours(count),
            EDataSamplingRange.SamplingDay => From.AddDays(count),
            _ => From.AddMonths(count)
        };

        [Theory]
        [InlineData(EDataSamplingRange.SamplingSecond, 10)]
        [InlineData(EDataSamplingRange.SamplingMinute, 5)]
        [InlineData(EDataSamplingRange.SamplingHour, 2)]
        [InlineData(EDataSamplingRange.SamplingDay, 1)]
        [InlineData(EDataSamplingRange.SamplingMonth, 3)]
        public void DataIsSampledIntoRangesOfTheFactor(EDataSamplingRange range, int factor)
        {
            var firstEnd = Add(range, factor);
            // Values 2 at From and 4 halfway through the first bucket average to 3. The value 6
            // sits exactly at the first bucket's end and so starts the second. For seconds with
            // factor 10, the buckets are [0 s, 10 s) and [10 s, 20 s).
            var data = new[] { Entry(From, 2), Entry(From.AddTicks((firstEnd - From).Ticks / 2), 4), Entry(firstEnd, 6) };

            var samples = new PerformanceDataSampler(range, factor).DoSamplingData(From, Add(range, 2 * factor), "node", data).ToList();

            Assert.Equal(2, samples.Count);
            // Each sample is stamped with its bucket start and with the host name passed in, here
            // node.
            Assert.Equal((From, 3.0, false, "node"), (samples[0].TimeStampUtc, samples[0].Value, samples[0].IsEmpty, samples[0].HostName));
            Assert.Equal((firstEnd, 6.0, false), (samples[1].TimeStampUtc, samples[1].Value, samples[1].IsEmpty));
        }

        [Theory]
        [InlineData(false, 6.0)]
        [InlineData(true, 3.0)]
        public void HostsAreGroupedIntoOneSeriesBySumOrAverage(bool average, double expected)
        {
            // The empty host3 entry and the null series count in neither the sum nor the average:
            // 2 + 4 = 6, and 6 / 2 = 3.
            var hosts = new[] { new[] { Entry(From, 2, "host1") }, new[] { Entry(From, 4, "host2") }, new[] { Entry(From, 100, "host3", empty: true) }, null };

            var sample = Assert.Single(new PerformanceDataSampler(useAverageGroupFunc: average).DoGroupSampledData(hosts));

            Assert.Equal((expected, false, (string)null), (sample.Value, sample.IsEmpty, sample.HostName));
        }

        [Fact]
        public void OnlyEmptyOrMissingSamplesGroupIntoAnEmptySample()
        {
            // A lone empty entry gives one empty sample of value 0, while a null or empty series
            // gives no sample.
            var sample = Assert.Single(new PerformanceDataSampler().DoGroupSampledData(new[] { new[] { Entry(From, 5, empty: true) } }));

            Assert.Equal((0.0, true), (sample.Value, sample.IsEmpty));
            Assert.Empty(new PerformanceDataSampler().DoGroupSampledData(new PerformanceCounterEntry[][] { null }));
            Assert.Empty(new PerformanceDataSampler().DoGroupSampledData(new[] { new PerformanceCounterEntry[0] }));

            // Counter 7 has no entry at the minute where counter 8 has one, so grouping adds an
            // empty counter-7 sample of value 0 there.
            var samples = new PerformanceDataSampler().DoGroupSampledData(new[] { new[] { Entry(From, 2), Entry(From.AddMinutes(1), 4, counterId: 8) } });
            var missing = Assert.Single(samples, s => s.CounterId == 7 && s.TimeStampUtc == From.AddMinutes(1));
            Assert.Equal((0.0, true), (missing.Value, missing.IsEmpty));
        }

        [Theory]
        [InlineData(EDataSamplingRange.SamplingMinute, 60, 0)]
        [InlineData(EDataSamplingRange.SamplingMinute, 0, 2 * 86400)]
        [InlineData(EDataSamplingRange.SamplingNone, 0, 60)]
        public void SamplingRefusesAnEmptyOrReversedRangeTooManySamplesAndNoSampling(EDataSamplingRange range, int fromSeconds, int toSeconds)
        {
            var sampler = new PerformanceDataSampler(range);

            // The cases are a minute range from 60 s back to 0, a minute range over two days (2880
            // samples), and no sampling at all.
            Assert.ThrowsAny<ArgumentException>(() => sampler.DoSamplingData(From.AddSeconds(fromSeconds), From.AddSeconds(toSeconds), "node", new[] { Entry(From, 1) }));
        }
    }
}
