/*
 * Holds the data-management settings of a collector set: an enabled flag, a pre-run check flag,
 * disk, size and folder-count thresholds where zero means no limit, a resource policy that
 * defaults to deleting the largest, and three file names. Clone returns a field-by-field copy.
 */
using System;
using System.Xml.Serialization;
using LanroLia.Utils.Serialization;

namespace LanroLia.PerformanceManagement.Configuration
{
    public class DataManager : ICloneable
    {
        // ***************
        // Static members
        // ***************
        public const ulong NoMinimumSpaceRemainAvailable = 0;
        /// <summary>
        /// These three zero constants are the "no threshold" defaults for MinFreeDisk, MaxSize and
        /// MaxFolderCount.
        /// </summary>
        public const ulong NoMaxSizeForFilesUnderCollector = 0;
        public const ulong NoMaxNumOfSubFoldersThreshold = 0;


        public ECfgBoolean Enabled { get; set; } = ECfgBoolean.No;

        public ECfgBoolean CheckBeforeRunning { get; set; } = ECfgBoolean.No;

        public ulong MinFreeDisk { get; set; } = NoMinimumSpaceRemainAvailable;

        public ulong MaxSize { get; set; } = NoMaxSizeForFilesUnderCollector;

        public ulong MaxFolderCount { get; set; } = NoMaxNumOfSubFoldersThreshold;

        public string ReportFileName { get; set; }

        public EResourcePolicy ResourcePolicy { get; set; } = EResourcePolicy.DeleteLargest;

        public string RuleTargetFileName { get; set; }

        public string EventsFileName { get; set; }

        public DataManager()
        {
        }

        #region ICloneable

        /// <summary>
        /// MemberwiseClone copies each property's backing field into a new instance. The string
        /// values end up shared between the two instances.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
