// Stand-in for the LanroLia platform framework: NLog loggers and the platform's log folder.
using System;
using System.IO;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace LanroLia.Common.Log
{
    /// <summary>
    /// Gives the platform's loggers; the log is written into the log folder.
    /// </summary>
    public static class PlatformLogManager
    {
        private const string DefaultLoggerName = "Platform";
        private static string s_outputDirectory = Path.Combine(AppContext.BaseDirectory, "logs");

        /// <summary>
        /// Writes the log of all loggers into <paramref name="fileName"/> in <paramref name="folder"/>, Info and above.
        /// </summary>
        public static void Initialize(string folder, string fileName)
        {
            s_outputDirectory = folder;
            var config = new LoggingConfiguration();
            var file = new FileTarget("file")
            {
                FileName = Path.Combine(folder, fileName),
                Layout = "${longdate}|${level:uppercase=true}|${logger}|${message}${onexception:|${exception:format=tostring}}"
            };
            config.AddRule(LogLevel.Info, LogLevel.Fatal, file);
            LogManager.Configuration = config;
        }

        public static ILogger GetDefaultLogger(string name = null)
        {
            return LogManager.GetLogger(name ?? DefaultLoggerName);
        }

        public static string GetOutputDirectory()
        {
            return s_outputDirectory;
        }
    }
}
