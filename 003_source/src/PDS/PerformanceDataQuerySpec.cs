using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Runtime.Serialization;

namespace LanroLia.Platform.InterfaceProvider.PerformanceDataService.Models
{
    /// <summary>
    /// Data specification for query
    /// </summary>
    [DataContract]
    public class PerformanceDataQuerySpec
    {
        /// <summary>
        /// Query data resource.
        /// </summary>
        [Newtonsoft.Json.JsonConverter( typeof( Newtonsoft.Json.Converters.StringEnumConverter ) )]
        public enum ResourceNameEnum
        {
            /// <summary>
            /// Sent as the EnumMember strings, so renaming them changes the wire format; numbering
            /// from 1 leaves 0, the default of an unset property, without a name.
            /// </summary>
            [EnumMember( Value = "overallUsage" )]
            OverallUsageEnum = 1,

            [EnumMember( Value = "hostUsage" )]
            HostUsageEnum
        }

        /// <summary>
        /// Sampling range for query
        /// </summary>
        [Newtonsoft.Json.JsonConverter( typeof( Newtonsoft.Json.Converters.StringEnumConverter ) )]
        public enum SamplingRangeEnum
        {
            [EnumMember( Value = "samplingNone" )]
            SamplingNoneEnum = 1,

            [EnumMember( Value = "samplingMinute" )]
            SamplingMinuteEnum,

            [EnumMember( Value = "samplingHour" )]
            SamplingHourEnum,

            [EnumMember( Value = "samplingDay" )]
            SamplingDayEnum,

            [EnumMember( Value = "samplingMonth" )]
            SamplingMonthEnum,

            /// <summary>
            /// Declared last, so it takes 6; moving it earlier would renumber every member after
            /// it.
            /// </summary>
            [EnumMember( Value = "samplingSecond" )]
            SamplingSecondEnum
        }


        /// <summary>
        /// Maximum time for query
        /// </summary>
        private static readonly Int64 MaxUnixTimeSeconds = DateTimeOffset.MaxValue.ToUnixTimeSeconds();


        /// <summary>
        /// String for current time
        /// </summary>
        private const String CurrentTimeValue = "current";


        /// <summary>
        /// String for the last time
        /// </summary>
        private const String LastTimeValue = "last";


        /// <summary>
        /// DataTime format for concatenation
        /// </summary>
        private const String DateTimeFormat = "yyyy-MM-ddTHH\\:mm\\:ss.fff\\Z";


        /// <summary>
        /// Counters to query.
        /// </summary>
        [DataMember( Name = "counterNames" )]
        public String[] CounterNames { get; set; }

        /// <summary>
        /// Counter resource.
        /// </summary>
        [Required]
        [DataMember( Name = "resourceName" )]
        public ResourceNameEnum ResourceName { get; set; }

        /// <summary>
        /// Start time in UTC.
        /// </summary>
        [Required]
        [DataMember( Name = "startTimeUtc" )]
        public String StartTimeUtc { get; set; }

        /// <summary>
        /// End time in UTC.
        /// </summary>
        [Required]
        [DataMember( Name = "endTimeUtc" )]
        public String EndTimeUtc { get; set; }

        /// <summary>
        /// Sampling range.
        /// </summary>
        [Required]
        [DataMember( Name = "samplingRange" )]
        public SamplingRangeEnum SamplingRange { get; set; }

        /// <summary>
        /// Sampling factor.
        /// </summary>
        [Required]
        [DataMember( Name = "samplingFactor" )]
        public Int32 SamplingFactor { get; set; }

        /// <summary>
        /// Query start time.
        /// </summary>
        public Int64 FromTimeUtc => ParseTime( this.StartTimeUtc );

        /// <summary>
        /// Query end time.
        /// </summary>
        public Int64 ToTimeUtc => ParseTime( this.EndTimeUtc );



        /// <summary>
        /// Parses time object.
        /// </summary>
        /// <param name="timeUtc">Time as unix seconds, keyword or formatted UTC string.</param>
        /// <returns>Unix time in seconds.</returns>
        private static Int64 ParseTime( String timeUtc )
        {
            // Null or empty means an open end: 253402300799, the Unix seconds of
            // DateTimeOffset.MaxValue (9999-12-31 23:59:59 UTC).
            if ( String.IsNullOrEmpty( timeUtc ) )
            {
                return PerformanceDataQuerySpec.MaxUnixTimeSeconds;
            }

            // Checked before the keywords and the date format, so any integer string is read as
            // Unix seconds, e.g. "60" is one minute past the epoch; negative values pass through.
            if ( Int64.TryParse( timeUtc, out var unixTimeSeconds ) )
            {
                return unixTimeSeconds;
            }

            // The match ignores case. Because the properties call this on every read, FromTimeUtc
            // and ToTimeUtc move with the clock.
            if ( String.Equals( timeUtc, PerformanceDataQuerySpec.CurrentTimeValue, StringComparison.OrdinalIgnoreCase ) )
            {
                return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }

            if ( String.Equals( timeUtc, PerformanceDataQuerySpec.LastTimeValue, StringComparison.OrdinalIgnoreCase ) )
            {
                return PerformanceDataQuerySpec.MaxUnixTimeSeconds;
            }

            // Only the exact millisecond form with a literal Z parses, e.g.
            // "1970-01-01T00:01:00.000Z" gives 60; the null provider means current culture
            // formatting rules.
            if ( DateTimeOffset.TryParseExact( timeUtc, PerformanceDataQuerySpec.DateTimeFormat, null, DateTimeStyles.AssumeUniversal, out var dateTimeOffset ) )
            {
                return dateTimeOffset.ToUnixTimeSeconds();
            }

            // Any other text also yields the maximum rather than an error, so an unparsable value
            // reads the same as an open end.
            return PerformanceDataQuerySpec.MaxUnixTimeSeconds;
        }
    }
}
