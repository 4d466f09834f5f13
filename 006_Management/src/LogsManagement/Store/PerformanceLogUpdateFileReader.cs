using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace LanroLia.PerformanceManagement.LogsManagement.Store
{
    /// <summary>
    /// Performance log update file (.csv) storage reader
    /// </summary>
    /// <remarks>
    /// File format: {HostName}@{CollectorName}#{FirstDate}-{LastDate}.csv
    /// Example: TEST-DC1@MyDataCollectorSet#20211112235000-20211112235959.csv
    /// </remarks>
    internal class PerformanceLogUpdateFileReader : IPerformanceLogResourceReader, IDisposable
    {
        /// <summary>
        /// .csv file-specific format for separation the samples in a performance data set
        /// </summary>
        const char PerformanceSamplesSeparator = ',';
        private string _updateFile;
        private StreamReader _updateFileReader = null;
        private ReaderContext _context;
        private IPerformanceLogCounterNameResolver _counterResolver;
        private List<PerformanceLogCounterInfo> _countersInfo = null;
        private PerformanceLogCounterSample _currentSample = null;
        private bool _deleteUpdateFileAfterClose = false;

        /// <summary>
        /// Creates an instance of PerformanceLogUpdateFileReader
        /// </summary>
        /// <param name="filePath">Performance log file</param>
        /// <param name="counterResolver"></param>
        /// <param name="deleteOnClose">This flag is true if the file should be deleted after the reading is completed</param>
        internal PerformanceLogUpdateFileReader(string filePath, IPerformanceLogCounterNameResolver counterResolver, bool deleteOnClose = false)
        {
            _updateFile = filePath;
            _counterResolver = counterResolver;
            _deleteUpdateFileAfterClose = deleteOnClose;
        }

        #region IPerformanceLogResourceReader implementation
        public PerformanceLogCounterSample Current => _currentSample;

        public void Close()
        {
            //determine if this reader should delete the file
            bool deleteFile = _deleteUpdateFileAfterClose && IsEof();

            _updateFileReader?.Close();
            _updateFileReader = null;

            if (deleteFile)
            {
                // File.Delete does not throw if the file is already gone.
                File.Delete(_updateFile);
            }
        }

        public bool IsEof()
        {
            // A reader that is not open counts as at end of file.
            return _updateFileReader?.EndOfStream ?? true;
        }

        public void Open()
        {
            // Already opened
            if (this._updateFileReader != null) return;

            // Open a performance log
            Reset();
            // FileShare.Read lets others read the file while it is open but not write to it.
            FileStream fileStream = File.Open(_updateFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            _updateFileReader = new StreamReader(new BufferedStream(fileStream));
            // Reads the header line, so ReadNext starts at the first data row.
            _countersInfo = ReadCountersInfo();

            if (_countersInfo != null)
            {
                // The context starts at the end of a row, so the first ReadNext loads a line.
                _context = new ReaderContext(_countersInfo.Count);
            }
        }

        public IEnumerable<PerformanceLogCounterInfo> GetCountersInfo()
        {
            return _countersInfo;
        }
        /// <summary>
        /// Requires Open, because _context is only created there.
        /// </summary>
        public PerformanceLogCounterSample ReadNext()
        {
            // Get a next sample from a sample-set
            if (_context.IsEndOfDate())
            {
                // Read a next sample-set from the performance file
                if (_updateFileReader.EndOfStream)
                {
                    _currentSample = null;
                    return null;
                }
                else
                {
                    // Each row needs a timestamp plus one value per header counter. Values must
                    // not contain commas, because the split ignores quotes.
                    _context.MoveNextDate(_updateFileReader.ReadLine().Split(PerformanceSamplesSeparator));
                }
            }
            else
            {
                // Each call returns one counter of the current row. With N counters, one row is
                // returned over N calls.
                _context.MoveNextCounter();
            }
            SetCurrentCounter();
            return _currentSample;
        }

        #endregion // IPerformanceLogResourceReader implementation

        #region Private members
        /// <summary>
        /// Set the new context as "_currentSample"
        /// </summary>
        private void SetCurrentCounter()
        {
            // Column 0 holds the timestamp, so column k maps to counter k-1. Example: position 3
            // pairs the value in column 3 with _countersInfo[2].
            _currentSample = new PerformanceLogCounterSample(
                _countersInfo[_context.CounterNumber - 1].Counter,
                _context.Timestamp.Trim('\"'),
                _context.SampleValue.Trim('\"'));
        }

        private void Reset()
        {
            // Clears the previous state before the file is opened again.
            _countersInfo = new List<PerformanceLogCounterInfo>();
            _currentSample = null;
            _context?.Reset();
        }
        /// <summary>
        /// Reading the counters from the first lime in the performance log
        /// </summary>
        /// <returns></returns>
        private List<PerformanceLogCounterInfo> ReadCountersInfo()
        {
            if (_updateFileReader.EndOfStream)
            {
                // An empty file yields no counters, and ReadNext then returns null at once.
                return new List<PerformanceLogCounterInfo>();
            }

            var performanceSamples = _updateFileReader.ReadLine().Split(PerformanceSamplesSeparator);
            // Example: a header with 4 columns gives 3 counters, because the first column is the
            // timestamp.
            var counterList = new List<PerformanceLogCounterInfo>(performanceSamples.Length - 1);

            // Skip the first column
            for (int i = 1; i < performanceSamples.Count(); i++)
            {
                counterList.Add(new PerformanceLogCounterInfo(performanceSamples[i].Trim('\"')));
            }
            return counterList;
        }

        class ReaderContext
        {
            public int NumberCounters = 0;
            public int CurrentCounterPosition = 0;
            public string[] CurrentSampleSet;
            public ReaderContext(int numberCounters)
            {
                // Starting at NumberCounters makes IsEndOfDate true, so the first ReadNext loads a
                // row.
                CurrentCounterPosition = NumberCounters = numberCounters;
            }

            public string Timestamp => CurrentSampleSet[0];

            public string SampleValue => CurrentSampleSet[CurrentCounterPosition];

            public int CounterNumber => CurrentCounterPosition;

            /// <summary>
            /// Positions run from 1 to NumberCounters; position 0 is the timestamp column.
            /// </summary>
            public bool IsEndOfDate() => CurrentCounterPosition == NumberCounters;

            public void MoveNextCounter()
            {
                CurrentCounterPosition++;
            }

            public void MoveNextDate(string[] sampleSet)
            {
                CurrentCounterPosition = 1;   // Starting the counter iteration from the second column
                CurrentSampleSet = sampleSet;
            }

            public void Reset()
            {
                NumberCounters = 0;
                CurrentCounterPosition = 0;
                CurrentSampleSet = null;
            }
        }

        #endregion Private members

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Close can delete the file if the reader is at end of stream.
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    Close();
                }

                _updateFileReader = null;
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion // IDisposable Support
    }
}
