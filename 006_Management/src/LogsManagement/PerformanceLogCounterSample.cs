/*
 * Turns one raw value cell from a performance log, plus its timestamp, into a read-only sample.
 * The value is parsed as a double in a fixed culture and the timestamp is normalised to UTC.
 */
using LanroLia.PerformanceManagement.Configuration.Counters;
using System;
using System.Globalization;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    /// <summary>
    /// Encapsulates the sample of the performance counter.
    /// </summary>
    public class PerformanceLogCounterSample
    {
        public readonly DateTime TimeStampUtc;
        public readonly PerformanceCounter CounterInstance;
        public readonly double PerformanceSample = 0;

        /// <summary>
        /// en-GB uses '.' as the decimal separator, so "14603.46" parses as 14603.46 whatever the
        /// machine culture is; one instance is shared by all samples.
        /// </summary>
        private static CultureInfo formatCulture = CultureInfo.CreateSpecificCulture("en-GB");

        public PerformanceLogCounterSample(PerformanceCounter counterInstance, string timestampUtc, string sampleValue)
        {
            CounterInstance = counterInstance;

            if (sampleValue != null)
            {
                sampleValue = sampleValue.Trim();
                // On failure TryParse writes 0 into PerformanceSample, so a non-numeric cell reads
                // as 0, the same as a null sampleValue.
                if (!double.TryParse(sampleValue,
                    NumberStyles.Float, formatCulture, out PerformanceSample))
                {
                    //ignore strings, like: "\\dc1\processor(total)\user time",";14603.46825885508"
                }
            }
            // Runs after the value is set, so a null or unparseable timestamp throws from the
            // constructor even when the value parsed.
            TimeStampUtc = DateTime.Parse(timestampUtc, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
        }

        /// <summary>
        /// Gets Counter instance name (e.g. machine_name\processor(total)\% time)
        /// </summary>
        public string CounterName
        {
            get { return CounterInstance?.GetFullInstanceName(null); }
        }
    }
}
