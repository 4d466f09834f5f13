/*
 * Entity Framework Core context over a SQLite file holding hosts, collectors, counters, counter
 * contexts and samples. Samples are keyed by host, collector, counter, timestamp and context. The
 * constructor makes sure the schema exists, and deletes and recreates the database when creation
 * throws. The model seeds two fixed counter contexts that queries rely on. The registry methods
 * add a host or collector by lowercase name only when it is missing, and AcquireLock exposes one
 * static lock shared by all instances.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using NLog;
using LanroLia.PerformanceManagement.CountersStore.EntityStore.Model;

namespace LanroLia.PerformanceManagement.CountersStore.EntityStore.Model
{
    internal class PerformanceDbContext : DbContext, IPerformanceCountersRegistry
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        // Performance counters DB settings
        public const string DefaultPerformanceDbName = "LanroLia.Performance";

        /// <summary>
        /// Seeded through HasData: id 1 is the single-space "none" context and id 2 is "_total".
        /// PerformanceDataView treats id 2 as the total and ids above 2 as real instances.
        /// </summary>
        public const int DefaultPerformanceCounterContextNoneId = 1;
        public const int DefaultPerformanceCounterContextTotalId = 2;
        public const string DefaultPerformanceCounterContextNone = " ";

        // thread synchronization
        private static readonly object _syncObj = new object();

        // DB context attributes
        private string _connectionString;

        /// <summary>
        /// _connectionString must be set before Database is touched, because OnConfiguring reads it
        /// when the context is first configured. A null or empty value falls back to the file
        /// beside the assembly.
        /// </summary>
        internal PerformanceDbContext(string connectionString = null)
        {
            _connectionString = connectionString;
            if (string.IsNullOrEmpty(_connectionString))
            {
                _connectionString = GetDefaultDbConnectionString();
            }

            // If EnsureCreated throws, the error is logged and the database is deleted.
            // EnsureDeleted returns true only when something was deleted, and only then is it
            // created again, so all stored data is lost. A second failure propagates to the
            // caller.
            var recreateTargetDb = false;
            try
            {
                Database.EnsureCreated();
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed to create the performance DB context. Error ('{ex.Message}')");
                recreateTargetDb = Database.EnsureDeleted();
            }

            if (recreateTargetDb)
            {
                Database.EnsureCreated();
            }
        }

        public DbSet<MdlPerformanceHost> Hosts { get; set; }
        public DbSet<MdlPerformanceCollectorInfo> Collectors { get; set; }
        public DbSet<MdlPerformanceCounterInfo> Counters { get; set; }
        public virtual DbSet<MdlPerformanceCounterContext> CounterContexts { get; set; }
        public virtual DbSet<MdlPerformanceCounterSample> CounterSamples { get; set; }

        /// <summary>
        /// Override OnConfiguring to setup custom settings for the DbContext 
        /// </summary>
        /// <param name="optionsBuilder">Options builder</param>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // Options configured elsewhere take precedence; the SQLite connection string is
            // applied only when nothing has been configured yet.
            if (optionsBuilder.IsConfigured) return;
            optionsBuilder.UseSqlite(_connectionString);
        }

        /// <summary>
        /// Override OnModelCreating to setup custom model mapping settings for the DbContext 
        /// </summary>
        /// <param name="modelBuilder"></param>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // define composite primary key for CounterSample table
            modelBuilder.Entity<MdlPerformanceCounterSample>().HasKey(k =>
                new
                {
                    k.HostId, k.CollectorId, k.CounterId, k.TimeStampUtc,
                    k.CounterContextId
                });
            // Add tables indexes
            modelBuilder.Entity<MdlPerformanceHost>().HasIndex(m => m.DnsHostName).IsUnique();
            // The unique indexes on host DNS name, collector name and context full name make a
            // second insert of the same name fail in SaveChanges, which is why the register
            // methods check first.
            modelBuilder.Entity<MdlPerformanceCollectorInfo>().HasIndex(m => m.Name).IsUnique();
            modelBuilder.Entity<MdlPerformanceCounterContext>().HasIndex(m => m.FullName).IsUnique();
            // A plain index on TimeStampUtc supports the time-window filters used in sample
            // queries.
            modelBuilder.Entity<MdlPerformanceCounterSample>().HasIndex(m => m.TimeStampUtc);

            // define default counter context names
            modelBuilder.Entity<MdlPerformanceCounterContext>().HasData(
                MdlPerformanceCounterContext.Create(DefaultPerformanceCounterContextNone,
                    DefaultPerformanceCounterContextNoneId),
                MdlPerformanceCounterContext.Create("_total", DefaultPerformanceCounterContextTotalId)
            );
            base.OnModelCreating(modelBuilder);
        }

        /// <summary>
        /// Queries the Counters set and returns null when no counter has that id.
        /// </summary>
        public string GetPerformanceCounterName(int counterId)
        {
            return Counters.FirstOrDefault(c => c.Id == counterId)?.FullName;
        }

        #region interface implementation

        public object AcquireLock => _syncObj;

        /// <summary>
        /// The name is lowercased before both the lookup and the insert, so "Web" and "web"
        /// register one collector. AsNoTracking keeps the lookup from attaching entities, and
        /// SaveChanges writes the new row at once.
        /// </summary>
        public void RegisterPerformanceCollector(string collectorName)
        {
            collectorName = collectorName.ToLowerInvariant();
            var existingCollector = Collectors.AsNoTracking().SingleOrDefault(c => c.Name == collectorName);
            if (existingCollector != null)
            {
                return;
            }

            Collectors.Add(new MdlPerformanceCollectorInfo() {Name = collectorName});
            SaveChanges();
        }

        /// <summary>
        /// Does nothing when the lowercase host name already exists, so a NetBIOS name passed for a
        /// known host is not stored.
        /// </summary>
        public void RegisterHost(string hostName, string netBiosName = null)
        {
            hostName = hostName.ToLowerInvariant();
            var existingHost = Hosts.AsNoTracking().SingleOrDefault(c => c.DnsHostName == hostName);
            if (existingHost != null)
            {
                return;
            }

            Hosts.Add(new MdlPerformanceHost()
            {
                DnsHostName = hostName,
                NetBiosHostName = netBiosName
            });
            SaveChanges();
        }

        #endregion

        #region private methods

        internal static string GetDefaultDbConnectionString()
        {
            // Builds a "Filename = <path>" connection string that points to
            // LanroLia.Performance.db in the directory of the executing assembly. The path comes
            // from the local path of the assembly's CodeBase URI.
            return $"Filename = {Path.Combine(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath), "LanroLia.Performance.db")}";
        }

        #endregion
    }
}
