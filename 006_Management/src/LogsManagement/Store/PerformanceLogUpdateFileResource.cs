/*
 * Describes one performance-log update file from its name alone, in the form
 * host@collector#start-end.csv with both times written as yyyyMMddHHmmss. The constructor parses
 * the name once and caches the parts, and the properties then return those cached values. Create
 * accepts only another instance of this type and re-parses its Resource string.
 */
using System;
using System.Globalization;
using System.IO;

namespace LanroLia.PerformanceManagement.LogsManagement.Store
{
    /// <summary>
    /// Performance log update file resource
    /// </summary>
    /// <remarks>
    /// File format: "^.*@.+#\d+-\d+.csv$";
    /// </remarks>
    internal class PerformanceLogUpdateFileResource : IPerformanceLogResource
    {
        /// <summary>
        /// Holds the parsed parts of an update file name, filled once in BuildResource.
        /// </summary>
        public struct UpdateFileInfo
        {
            public DateTime FirstTimeUtc;
            public DateTime LastTimeUtc;
            public string HostName;
            public string CollectorName;
        }

        private const string UpdateFileDateFormat = "yyyyMMddHHmmss";

        internal PerformanceLogUpdateFileResource(string fileNameInStorage)
        {
            // ValidateFileName returns true for every input, so a bad name is rejected only when
            // BuildResource parses it.
            if (!ValidateFileName(fileNameInStorage))
            {
                throw new ArgumentException($"Invalid the update file format [file:{fileNameInStorage}]");
            }

            BuildResource(fileNameInStorage);
        }

        public static PerformanceLogUpdateFileResource Create(IPerformanceLogResource fileResource)
        {
            if (fileResource == null)
                throw new ArgumentNullException(nameof(fileResource));

            // The new instance is rebuilt from the source's Resource string, so its fields come
            // from a fresh parse rather than from the source object.
            if (!(fileResource is PerformanceLogUpdateFileResource))
            {
                throw new ArgumentException("Incompatible file resource.");
            }
            return new PerformanceLogUpdateFileResource(fileResource.Resource);
        }

        #region Implementation for the interface IPerformanceLogResource
        public DateTime FirstTimeUtc => _fileInfo.FirstTimeUtc;

        public DateTime LastTimeUtc => _fileInfo.LastTimeUtc;

        public string Resource => _fileName;
        public string HostName => _fileInfo.HostName;

        #endregion // Implementation for the interface IPerformanceLogResource

        /// <summary>
        /// Collector set name of the .csv resource
        /// </summary>
        public string CollectorName => _fileInfo.CollectorName;

        #region Private members

        /// <summary>
        /// Parse the .csv file name
        /// </summary>
        /// <returns>An initialized structure containing the file name data</returns>
        /// <example>
        /// Input: TEST-DC1@MyDataCollectorSet#20211112090807-20211112091607.csv
        /// Output: (HostName: TEST - DC1, CollectorName: MyDataCollectorSet, FirstTimeUtc: 20211112090807, LastTimeUtc: 20211112091607)
        /// </example>
        private static UpdateFileInfo ParseUpdateFileName(string updateLogFileName)
        {
            try
            {
                // For host@set#start-end.csv the parts are host, set and "start-end.csv";
                // splitting on '.' drops the extension and splitting on '-' gives the two times. A
                // hyphen in the host name is harmless, but an extra '@' or '#' anywhere shifts the
                // parts.
                var hostNameAndDataCollectorName = updateLogFileName.Split(new char[] { '@', '#' });
                var dateRange = hostNameAndDataCollectorName[2].Split('.');
                var dateInfo = dateRange[0].Split('-');

                return new UpdateFileInfo
                {
                    HostName = hostNameAndDataCollectorName[0],
                    CollectorName = hostNameAndDataCollectorName[1],
                    FirstTimeUtc = DateTime.ParseExact(dateInfo[0], UpdateFileDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal),
                    LastTimeUtc = DateTime.ParseExact(dateInfo[1], UpdateFileDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal)
                };
            }
            catch (Exception)
            {
                // Any failure, such as a missing part or a time that does not match the 14-digit
                // format, is rethrown as ArgumentException.
                throw new ArgumentException($"Invalid format of the update file name [file: {updateLogFileName}]");
            }
        }

        private bool ValidateFileName(string updateLogFileName)
        {
            return true;
        }

        private void BuildResource(string filePathInStorage)
        {
            _fileInfo = ParseUpdateFileName(filePathInStorage);
            // Resource returns exactly this string, including any directory part it carries.
            _fileName = filePathInStorage;
        }

        private string _fileName;
        private UpdateFileInfo _fileInfo;

        #endregion // Private members

    }
}
