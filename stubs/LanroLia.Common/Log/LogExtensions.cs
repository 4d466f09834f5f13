// Stand-in for the LanroLia platform framework: logger helpers.
using NLog;

namespace LanroLia.Common.Log.Extensions
{
    public static class LogExtensions
    {
        /// <summary>
        /// The logger with the caller's context; the stand-in's loggers carry their name only.
        /// </summary>
        public static ILogger WithContext(this ILogger logger)
        {
            return logger;
        }
    }
}
