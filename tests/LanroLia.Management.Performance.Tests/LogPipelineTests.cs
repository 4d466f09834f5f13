using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LanroLia.Common.Authentication;
using LanroLia.PerformanceManagement.Configuration.Counters;
using LanroLia.PerformanceManagement.LogsManagement;
using LanroLia.PerformanceManagement.LogsManagement.Store;
using LanroLia.PerformanceManagement.LogsManagement.Updater;
using Xunit;

namespace LanroLia.PerformanceManagement.Tests
{
    public class LogPipelineTests
    {
        /// <summary>
        /// A host whose first download fails, as on a network error; then it answers its update file.
        /// </summary>
        private sealed class HostFailingOnce : IPerformanceLogEndpoint
        {
            private readonly string _updateFile;
            /// <summary>
            /// Counts download calls. The post-increment below compares the old value, so only call
            /// 0 throws and every later call returns the resource.
            /// </summary>
            private int _downloads;

            public HostFailingOnce(string updateFile)
            {
                _updateFile = updateFile;
            }

            public string Name => "host1";

            public IEnumerable<IPerformanceLogResource> DownloadLogResources(string performanceCounterFileTemplate,
                DateTime searchFromDateUtc, string pathToDownload, AuthenticationData authToDownloadPath)
            {
                if (_downloads++ == 0)
                    throw new IOException("The network path was not found.");
                return new[] { new PerformanceLogUpdateFileResource(_updateFile) };
            }
        }

        [Fact]
        public void PipelineReadsAgainAfterAFailedDownload()
        {
            var folder = PerfLogFiles.NewFolder();
            var file = PerfLogFiles.WriteUpdateFile(folder, "host1", "lanrolia.perf", (PerfLogFiles.MinutesAgo(1), new[] { 1.0, 2 }));
            var pipeline = new PerformanceLogDataPipeline
            {
                LogProviderEndpoint = new HostFailingOnce(file),
                LogStore = new PerformanceLogFs("host1", "lanrolia.perf", new PerformanceLogFs.CreationContext { StorageRootPath = folder }),
                PerformanceCounter = new PerformanceCounterDataCollector("lanrolia.perf", "lanrolia.perf")
            };

            // Result rethrows a faulted task's failure wrapped in an AggregateException, so
            // ThrowsAny is used instead of expecting the IOException itself.
            Assert.ThrowsAny<Exception>(() => ((Task<IEnumerable<PerformanceLogDataChunk>>)pipeline.ReadNewDataAsync()).Result);

            // The second read must reach the file and give exactly one chunk, tagged with the
            // endpoint's host name.
            var chunk = Assert.Single(((Task<IEnumerable<PerformanceLogDataChunk>>)pipeline.ReadNewDataAsync()).Result);
            Assert.Equal("host1", chunk.HostName);
        }
    }
}
