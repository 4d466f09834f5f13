using System;

namespace LanroLia.PerformanceManagement.CountersStore
{
    /// <summary>
    /// Contains data for one performance counter instance and 
    /// allow to compare two such data items.
    /// </summary>
    public class PerformanceCounterEntry
    {
        /// <summary>
        /// Counter's system name.
        /// </summary>
        public string CounterName { get; set; }

        /// <summary>
        /// Counter's instance if any.
        /// </summary>
        public string CounterInstance { get; set; }

        /// <summary>
        /// Counter's unique id references counter's system name in performance counter info table.
        /// </summary>
        public int CounterId { get; set; }

        /// <summary>
        /// Counter's current measurement value for the counter name and instance (if any).  
        /// </summary>
        public double Value { get; set; }

        /// <summary>
        /// Counter's measurement timestamp values in UTC. 
        /// </summary>
        public DateTime TimeStampUtc { get; set; }

        /// <summary>
        /// The agent's hostname from which the performance counter data was collected. 
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// Gets or sets a performance counter group name
        /// </summary>
        public string InstanceGroup1 { get; set; }
        /// <summary>
        /// Gets or sets a performance counter group name
        /// </summary>
        public string InstanceGroup2 { get; set; }

        /// <summary>
        /// An empty performance value record flag 
        /// </summary>
        /// <remarks>
        /// It is expected that there are records which contain all performance data associated with a timestamp.
        /// Thus some performance data values can be missed and the record will be marked as an empty. 
        /// </remarks>
        public bool IsEmpty { get; set; }

        /// <summary>
        /// Creates a new counter info with zero value set and 
        /// the specified counter id and timestamp.
        /// </summary>
        /// <param name="counterInstance">The counter info's instance.</param>
        /// <param name="counterId">The counter info's id.</param>
        /// <param name="timeUtc">The counter info's last measurement timestamp.</param>
        /// <returns>A new instance of PerformanceCounter and 0 as its counter value.</returns>
        public static PerformanceCounterEntry CreateEmpty(int counterId, string counterInstance = null, DateTime timeUtc = default)
        {
            // CounterName stays null and Value stays 0. IsEmpty marks the entry as a placeholder
            // for a sample missing at that timestamp.
            return new PerformanceCounterEntry
            {
                HostName = string.Empty,
                CounterId = counterId,
                CounterInstance = counterInstance,
                TimeStampUtc = timeUtc,
                IsEmpty = true
            };
        }

        /// <summary>
        /// Creates a new performance counter duplicated [from] with the new value  [toNewTimeUtc].
        /// </summary>
        /// <param name="from">The source counter to copy from</param>
        /// <param name="toNewTimeUtc">The value of a new time stamp</param>
        /// <returns>A new instance of performance counter duplicated from the source item with the new time stamp.</returns>
        public static PerformanceCounterEntry Duplicate(PerformanceCounterEntry from, DateTime toNewTimeUtc)
        {
            // A null source throws. Every other field, IsEmpty included, is copied and only the
            // timestamp is replaced.
            if (from == null)
            {
                throw new ArgumentNullException(nameof(from));
            }
            // String fields are copied as shared references, which is harmless because strings are
            // immutable.
            return new PerformanceCounterEntry
            {
                CounterName = from.CounterName,
                CounterId = from.CounterId,
                Value = from.Value,
                IsEmpty = from.IsEmpty,
                TimeStampUtc = toNewTimeUtc,
                CounterInstance = from.CounterInstance,
                HostName = from.HostName,
                InstanceGroup1 = from.InstanceGroup1,
                InstanceGroup2 = from.InstanceGroup2
            };
        }
    }
}
