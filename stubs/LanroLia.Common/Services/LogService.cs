// Stand-in for the LanroLia platform framework: log level through NLog's configuration, logs zipped with System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using LanroLia.Common.Command;
using LanroLia.Common.DTO.Appliance;
using NLog;

namespace LanroLia.Common.Services
{
    internal sealed class LogService : ILogService
    {
        /// <inheritdoc />
        public DtoLogSettings GetLogSettings()
        {
            var levels = LogManager.Configuration?.LoggingRules.SelectMany(r => r.Levels).Select(l => l.Ordinal).ToList();
            return new DtoLogSettings { LogLevel = levels?.Count > 0 ? levels.Min() : LogLevel.Off.Ordinal };
        }

        /// <inheritdoc />
        public void SetLogSettings(DtoLogSettings settings)
        {
            var level = LogLevel.FromOrdinal(settings.LogLevel);
            foreach (var rule in LogManager.Configuration?.LoggingRules ?? Enumerable.Empty<NLog.Config.LoggingRule>())
                rule.SetLoggingLevels(level, LogLevel.Fatal);
            LogManager.ReconfigExistingLoggers();
        }

        /// <inheritdoc />
        public DtoSaveZipLogs ZipAndSaveLogs(DtoSaveZipLogsSettings settings, ICommandExecutionContext context)
        {
            Directory.CreateDirectory(settings.DestinationZipLogsPath);
            var name = $"logs_{DateTime.UtcNow:yyyyMMddHHmmssfff}.zip";

            using (var zip = ZipFile.Open(Path.Combine(settings.DestinationZipLogsPath, name), ZipArchiveMode.Create))
            {
                foreach (var dir in settings.SourceDirectories)
                    foreach (var file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                        AddFile(zip, file, Path.GetRelativePath(dir, file));

                foreach (var file in settings.SourceFiles)
                    AddFile(zip, file, Path.GetFileName(file));
            }

            return new DtoSaveZipLogs { LogsURL = name };
        }

        private static void AddFile(ZipArchive zip, string file, string entryName)
        {
            // The log files are still open for writing.
            using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var entry = zip.CreateEntry(entryName.Replace('\\', '/')).Open())
                source.CopyTo(entry);
        }
    }
}
