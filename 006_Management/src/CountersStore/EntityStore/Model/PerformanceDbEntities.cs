/*
 * Maps EF Core entity classes to the Hosts, CounterContexts and Counters tables, with column
 * limits declared through data annotations. Context rows get their ids from the database identity
 * column. Counter rows carry an id computed from their full name, so the same name always gives
 * the same id. Both entities with factory methods derive their stored fields from the full name
 * passed in.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Cryptography;
using System.Text;
using LanroLia.PerformanceManagement.CountersStore;

namespace LanroLia.PerformanceManagement.CountersStore.EntityStore.Model
{
    /// <summary>
    /// Table with set of hosts for which we store performance data
    /// </summary>
    [Table("Hosts")]
    public class MdlPerformanceHost
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Required]
        public int Id { get; set; }

        [Required]
        [StringLength(63, MinimumLength = 2)]
        public string DnsHostName { get; set; }

        [StringLength(15, MinimumLength = 1)]
        public string NetBiosHostName { get; set; }
    }

    [Table("CounterContexts")]
    public class MdlPerformanceCounterContext
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Required]
        [StringLength(512)]
        public string FullName { get; set; }

        [StringLength(512)]
        public string Part1 { get; set; }

        [StringLength(512)]
        public string Part2 { get; set; }

        [StringLength(512)]
        public string Part3 { get; set; }

        /// <summary>
        /// Part1 gets Group2 when the parse sets one, else Group1. Part2 then holds Group1 only
        /// when Group2 exists. If parsing gives null, both parts are null. Part3 is never set here.
        /// </summary>
        internal static MdlPerformanceCounterContext Create(string contextFullName, int? id = null)
        {
            var counterInst = LanroLia.PerformanceManagement.Configuration.Counters.PerformanceCounterInstance.Create(contextFullName, ':');
            return new MdlPerformanceCounterContext()
            {
                Id = id ?? 0,
                FullName = contextFullName,
                Part1 = counterInst?.Group2 ?? counterInst?.Group1,
                Part2 = (counterInst?.Group2 != null) ? counterInst?.Group1 : null
            };
        }
    }

    [Table("Counters")]
    public class MdlPerformanceCounterInfo
    {
        /// <summary>
        /// Not database-generated: callers must supply the id, which Create derives from the name.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        [Required]
        [StringLength(512, MinimumLength = 12)]
        public string FullName { get; set; }

        internal static MdlPerformanceCounterInfo Create(string counterName)
        {
            return new MdlPerformanceCounterInfo() { FullName = counterName, Id = GenerateCounterId(counterName) };
        }

        /// <summary>
        /// Takes the first four bytes of the SHA-256 hash of the UTF-8 name as an int, using
        /// BitConverter and the machine's byte order.
        /// </summary>
        internal static int GenerateCounterId(string counterName) { return BitConverter.ToInt32(SHA256.HashData(Encoding.UTF8.GetBytes(counterName))); }
    }
}
