using System.Collections.Generic;
using System.Xml.Serialization;

namespace LanroLia.PerformanceManagement.Configuration.Counters
{
    /// <summary>
    /// Data collector that samples performance counters into a comma separated log.
    /// </summary>
    public class PerformanceCounterDataCollector : DataCollector
    {
        /// <summary>
        /// Seconds between two samples.
        /// </summary>
        public ulong SampleInterval { get; set; } = 15;

        /// <summary>
        /// Log file format: 0 is comma separated values.
        /// </summary>
        public int LogFileFormat { get; set; }

        [XmlElement(ElementName = "Counter")]
        public List<string> Counters { get; set; } = new List<string>();

        public PerformanceCounterDataCollector(string name, string fileName) : base(name, fileName)
        {
            Type = EDataCollectorType.PerformanceCounter;
        }

        /// <summary>
        /// Needed by XmlSerializer; Type then comes only from the XML.
        /// </summary>
        public PerformanceCounterDataCollector()
        {
        }

        public override object Clone()
        {
            // The counter list is copied, so clone and source can change independently; base
            // fields follow through CloneBaseTo.
            var clone = new PerformanceCounterDataCollector { SampleInterval = SampleInterval, LogFileFormat = LogFileFormat, Counters = new List<string>(Counters) };
            CloneBaseTo(clone);
            return clone;
        }
    }
}
