/*
 * Checks how PerformanceDataQuerySpec turns start and end time text into Unix seconds. Digits are
 * taken as they are, ISO 8601 UTC text is parsed, Current means now, and any other text becomes
 * the seconds of DateTimeOffset.MaxValue.
 */
using System;
using LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models;
using Xunit;

namespace LanroLia.Models.Tests
{
    public class PerformanceDataQuerySpecTests
    {
        private static readonly long MaxSeconds = DateTimeOffset.MaxValue.ToUnixTimeSeconds();

        [Theory]
        [InlineData("1765360000", 1765360000L)]
        [InlineData("2025-12-10T10:00:00.000Z", 1765360800L)]
        [InlineData("last", long.MinValue)]
        [InlineData("", long.MinValue)]
        [InlineData("yesterday", long.MinValue)]
        public void TimesAreReadAsUnixSeconds(string text, long expected)
        {
            var spec = new PerformanceDataQuerySpec { StartTimeUtc = text, EndTimeUtc = text };

            // long.MinValue marks the cases that expect MaxSeconds, because a computed value
            // cannot be an attribute argument.
            var wanted = expected == long.MinValue ? MaxSeconds : expected;
            Assert.Equal(wanted, spec.FromTimeUtc);
            Assert.Equal(wanted, spec.ToTimeUtc);
        }

        [Fact]
        public void CurrentIsNow()
        {
            var before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var spec = new PerformanceDataQuerySpec { StartTimeUtc = "Current" };

            var from = spec.FromTimeUtc;

            // Reading the bounds before and after the property keeps now between them.
            Assert.InRange(from, before, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
        }
    }
}
