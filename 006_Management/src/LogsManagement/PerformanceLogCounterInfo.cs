/*
 * Parses a host-qualified full counter name into a PerformanceCounter and exposes that counter's
 * full name both with the host found at parse time and without any host part.
 */
using LanroLia.PerformanceManagement.Configuration.Counters;

namespace LanroLia.PerformanceManagement.LogsManagement
{
    public class PerformanceLogCounterInfo
    {
        private readonly PerformanceCounter _systemCounter;
        private readonly string _counterHostName;
        public const int CounterGenericKey = 0;

        public PerformanceLogCounterInfo(string hostFullCounterName)
        {
            // The name is lowercased before parsing, so inputs that differ only in case, such as
            // DC1 and dc1, reach ParseFullCounterName as the same string and yield equal counters
            // and hosts.
            _systemCounter = PerformanceCounter.ParseFullCounterName(hostFullCounterName.ToLowerInvariant());
            // The host is read once here; the null-conditional leaves it null when parsing returns
            // null.
            _counterHostName = _systemCounter?.Host;

        }

        /// <summary>
        /// Returns counter kind of full name 
        /// Example: "\\processor(total)\\user time"
        /// </summary>
        public string CounterFullSystemName
        {
            get { return _systemCounter.GetFullInstanceName(_counterHostName); }
        }

        /// <summary>
        /// Returns counter kind of full name without domain part
        /// Example: "processor(total)\\user time"
        /// </summary>
        public string CounterSystemName
        {
            get { return _systemCounter.GetFullInstanceName(null); }
        }

        internal PerformanceCounter Counter
        {
            get { return _systemCounter; }
        }

        private static int GenerateCounterKey(string counterName)
        {
            return counterName.GetHashCode();
        }
    }
}
