using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LanroLia.PerformanceManagement.CountersStore.EntityStore.Model
{
    /// <summary>
    /// Table of the collector sets that deliver performance data
    /// </summary>
    [Table("Collectors")]
    public class MdlPerformanceCollectorInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// BulkInsertCounters and RemoveHostCounters look collectors up by lowercased name, so a
        /// name stored in another case is not found.
        /// </summary>
        [Required]
        [StringLength(256)]
        public string Name { get; set; }
    }

    /// <summary>
    /// Table of the counter samples: one value of a counter instance of a host's collector at a time
    /// </summary>
    [Table("CounterSamples")]
    public class MdlPerformanceCounterSample
    {
        /// <summary>
        /// Inserts set these ids directly and leave the navigation properties below null. Queries
        /// use the navigations.
        /// </summary>
        public int HostId { get; set; }
        public int CollectorId { get; set; }
        public int CounterId { get; set; }
        public int CounterContextId { get; set; }
        public DateTime TimeStampUtc { get; set; }
        public double Value { get; set; }

        public MdlPerformanceHost Host { get; set; }
        public MdlPerformanceCollectorInfo Collector { get; set; }
        public MdlPerformanceCounterInfo Counter { get; set; }
        public MdlPerformanceCounterContext CounterContext { get; set; }
    }
}
