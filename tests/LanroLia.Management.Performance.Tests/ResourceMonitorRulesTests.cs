/*
 * Checks ResourceMonitor's static query rules. It covers how a query's from and to values,
 * including tokens and negative counts, become a UTC range, and how sampling range text is parsed
 * and turned into seconds. It also checks which time ranges are refused and that a failed detached
 * registration can be tried again.
 */
using System;
using LanroLia.PerformanceManagement.DTO;
using Xunit;
using Monitor = LanroLia.PerformanceManagement.ResourceMonitor.ResourceMonitor;

namespace LanroLia.PerformanceManagement.Tests
{
    public class ResourceMonitorRulesTests
    {
        private static readonly DateTime Start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void QueryTimesAreEvaluatedWithTheirTokensAndSamplingRange()
        {
            // The DateTimeNow token becomes the current time and DateTimeLastDate becomes
            // DateTime.MaxValue. The sampling range text here carries the Sampling prefix and the
            // Enum suffix.
            var now = Monitor.EvalTimeRange(new DtoPerformanceDataQuery { FromTimeUtc = PerformanceDataQueryTokens.DateTimeNow, ToTimeUtc = PerformanceDataQueryTokens.DateTimeLastDate, SamplingRange = "SamplingMinuteEnum" }, out var range);
            Assert.Equal(EDataSamplingRange.SamplingMinute, range);
            Assert.InRange(now.FromUtc, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Equal(DateTime.MaxValue, now.ToUtc);

            // A negative to value counts back from the from time in units of the sampling range
            // times the factor: -3 x 2 hours gives Start minus 6 hours to Start.
            var back = Monitor.EvalTimeRange(new DtoPerformanceDataQuery { FromTimeUtc = Start.Ticks, ToTimeUtc = -3, SamplingRange = "hour", SamplingFactor = 2 }, out range);
            Assert.Equal((Start.AddHours(-6), Start, EDataSamplingRange.SamplingHour), (back.FromUtc, back.ToUtc, range));

            // With neither time given, the range is open, from default(DateTime) to
            // DateTime.MaxValue.
            var open = Monitor.EvalTimeRange(new DtoPerformanceDataQuery { SamplingRange = "samplingNone" }, out range);
            Assert.Equal((default(DateTime), DateTime.MaxValue), (open.FromUtc, open.ToUtc));

            // Without a sampling range, a negative to value counts minutes: -10 gives Start minus
            // 10 minutes to Start.
            var minutes = Monitor.EvalTimeRange(new DtoPerformanceDataQuery { FromTimeUtc = Start.Ticks, ToTimeUtc = -10 });
            Assert.Equal((Start.AddMinutes(-10), Start), (minutes.FromUtc, minutes.ToUtc));
            // A positive to that is earlier than from yields a FromUtc of DateTime.MaxValue.
            Assert.Equal(DateTime.MaxValue, Monitor.EvalTimeRange(new DtoPerformanceDataQuery { FromTimeUtc = 2, ToTimeUtc = 1 }).FromUtc);
        }

        [Theory]
        [InlineData(-1L, null, "minute")]
        [InlineData(null, -1L, "minute")]
        [InlineData(0L, 1L, "week")]
        public void QueryWithANegativeStartOrAnEndBeforeNoStartOrABadRangeIsRefused(long? from, long? to, string samplingRange)
        {
            Assert.Throws<ArgumentException>(() => Monitor.EvalTimeRange(new DtoPerformanceDataQuery { FromTimeUtc = from, ToTimeUtc = to, SamplingRange = samplingRange }, out _));
        }

        [Theory]
        [InlineData("SamplingSecondEnum", EDataSamplingRange.SamplingSecond)]
        [InlineData("Minute", EDataSamplingRange.SamplingMinute)]
        [InlineData("hour", EDataSamplingRange.SamplingHour)]
        [InlineData("day", EDataSamplingRange.SamplingDay)]
        public void SamplingRangeIsReadFromNamesAndWords(string text, EDataSamplingRange expected)
        {
            Assert.True(Monitor.TryParseSamplingRange(text, out var range));
            Assert.Equal(expected, range);
        }

        [Theory]
        [InlineData("")]
        [InlineData("week")]
        [InlineData("99")]
        public void UnknownSamplingRangeIsNotRead(string text)
        {
            // Digits are not read as an enum value, and empty text is refused.
            Assert.False(Monitor.TryParseSamplingRange(text, out _));
        }

        [Theory]
        [InlineData("minute", 60)]
        [InlineData("SamplingHourEnum", 3600)]
        [InlineData("day", 86400)]
        [InlineData("week", 0)]
        public void SecondsInASamplingRange(string range, long seconds)
        {
            // An unknown word such as week answers 0 here instead of throwing, unlike the month
            // range below.
            Assert.Equal(seconds, Monitor.EvalSecondsInSamplingRange(range));
        }

        [Fact]
        public void SecondsOfAMonthAreRefused()
        {
            Assert.Throws<ArgumentException>(() => Monitor.EvalSecondsInSamplingRange(EDataSamplingRange.SamplingMonth));
        }

        [Fact]
        public void AHostWhoseRegistrationFailedCanBeRegisteredAgain()
        {
            var monitor = new ResourceMonitor.HostResourceMonitor();

            Assert.Throws<ArgumentNullException>(() => monitor.RegisterDetachedHost("host7", "test.local", null, "custom.set", null));
            // The same call fails the same way a second time, not with a duplicate-registration
            // error.
            Assert.Throws<ArgumentNullException>(() => monitor.RegisterDetachedHost("host7", "test.local", null, "custom.set", null));
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void TimeRangeFromTheLastDateOrReversedIsRefused(bool fromLast, bool reversed)
        {
            var from = fromLast ? DateTime.MaxValue : reversed ? Start.AddSeconds(1) : Start;
            Assert.Throws<ArgumentException>(() => Monitor.ValidateTimeRange(from, Start));
            // An open end of DateTime.MaxValue is accepted; only a from at MaxValue or a from
            // after to is refused.
            Monitor.ValidateTimeRange(Start, DateTime.MaxValue);
        }
    }
}
