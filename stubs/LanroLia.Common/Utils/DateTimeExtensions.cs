// Stand-in for the LanroLia platform framework: unix time conversions.
using System;

namespace LanroLia.Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Seconds since the unix epoch of a UTC time.
        /// </summary>
        public static long ToUnixTimeSeconds(this DateTime utcTime)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc)).ToUnixTimeSeconds();
        }

        /// <summary>
        /// UTC time of seconds since the unix epoch.
        /// </summary>
        public static DateTime ParseUnixTimeSeconds(this long unixTimeSeconds)
        {
            return DateTimeOffset.FromUnixTimeSeconds(unixTimeSeconds).UtcDateTime;
        }
    }
}
