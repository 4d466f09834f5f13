/*
 * Logging helpers built on NLog's ILogger. LogError writes a title line, or the exception message
 * when no title is given, followed by a JSON dump of the exception. The JSON also names the
 * calling method, which the compiler supplies through CallerMemberName. MeasureTime returns a
 * disposable that logs a start line when created and the elapsed time when disposed, so it is
 * meant to wrap a block in a using statement.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json;
using NLog;

namespace LanroLia.Platform.Plugin.PerformanceDataProvider.Utils
{
    public static class Extensions
    {
        public static void LogError(this ILogger logger, Exception exc, string title = null,
            [CallerMemberName] string methodName = null)
        {
            var jsonExc = SerializeException(exc, methodName);

            var sb = new StringBuilder(1024);
            sb.AppendLine(title ?? exc?.Message);
            sb.Append(jsonExc);

            logger.Error(sb.ToString());
        }

        private static string SerializeException(Exception exc, string methodName)
        {
            // Wraps the exception with the method name and full type name so the JSON is readable
            // even when the exception itself serialises sparsely.
            var o = new
            {
                MethodName = methodName,
                ExceptionType = exc?.GetType().FullName,
                ExceptionObject = exc,
            };
            string json = "";
            try
            {
                // The first attempt ignores ISerializable and serialises the exception by its
                // public properties.
                json = JsonConvert.SerializeObject(o, SerializerSettingsHard);
            }
            catch
            {
                try
                {
                    // On failure, the default contract resolver is tried, which honours
                    // ISerializable.
                    json = JsonConvert.SerializeObject(o, SerializerSettingsSoft);
                }
                catch
                {
                    // As a last resort, only the message and stack trace are written, which avoids
                    // serialising the exception object itself.
                    json = JsonConvert.SerializeObject
                    (
                        new
                        {
                            MethodName = methodName,
                            ExceptionType = exc?.GetType().FullName,
                            Message = exc.Message,
                            StackTrace = exc.StackTrace
                        }, 
                        Formatting.Indented
                    );
                }
            }

            // JSON escapes line breaks inside strings. Turning the escaped sequences back into
            // real newlines makes stack traces print on several lines.
            return json.Replace(@"\r\n", "\r\n").Replace(@"\n", "\n");
        }


        /// <summary>
        /// Null and default values are dropped to keep the dump short, and reference loops are
        /// skipped rather than throwing.
        /// </summary>
        private static readonly JsonSerializerSettings SerializerSettingsHard = new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver()
                { IgnoreSerializableInterface = true }
        };

        private static readonly JsonSerializerSettings SerializerSettingsSoft = new JsonSerializerSettings()
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            DefaultValueHandling = DefaultValueHandling.Ignore,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static IDisposable MeasureTime(this ILogger logger, string title)
        {
            return new TimeMeasurer(logger, title);
        }

        /// <summary>
        /// A struct, but it is boxed when returned as IDisposable, so disposing the returned value
        /// stops the same stopwatch that was started.
        /// </summary>
        private struct TimeMeasurer : IDisposable
        {
            public TimeMeasurer(ILogger logger, string title)
            {
                // The start line is logged before the stopwatch starts, so logging time is not
                // counted.
                logger.Info(title + ". Started...");
                _logger = logger;
                _title = title;
                _sw = Stopwatch.StartNew();
            }

            public void Dispose()
            {
                _sw.Stop();
                _logger.Info($"{_title}. Finished in {_sw.Elapsed}");
            }

            private readonly ILogger _logger;
            private readonly Stopwatch _sw;
            private readonly string _title;
        }

    }
}
