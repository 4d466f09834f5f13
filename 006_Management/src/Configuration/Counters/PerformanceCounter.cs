using System.Text.RegularExpressions;

namespace LanroLia.PerformanceManagement.Configuration.Counters
{
    /// <summary>
    /// A Windows performance counter path: \\host\object(instance)\counter, host and instance optional.
    /// </summary>
    public class PerformanceCounter
    {
        /// <summary>
        /// Object may hold neither '(' nor '\'. The instance part is greedy, so
        /// \Process(a(1))\Count gives instance "a(1)". Example: \\srv\Memory\Available MBytes gives
        /// host "srv" and no instance.
        /// </summary>
        private static readonly Regex CounterPath = new Regex(@"^(?:\\\\(?<host>[^\\]+))?\\(?<object>[^\\(]+)(?:\((?<instance>.*)\))?\\(?<counter>[^\\]+)$");

        public string Host { get; private set; }
        public string Object { get; private set; }
        public string Instance { get; private set; }
        public string Counter { get; private set; }

        /// <summary>
        /// Parses a counter path; null when the text is not one.
        /// </summary>
        public static PerformanceCounter ParseFullCounterName(string fullCounterName)
        {
            var match = CounterPath.Match(fullCounterName ?? "");
            if (!match.Success)
                return null;
            return new PerformanceCounter
            {
                Host = match.Groups["host"].Success ? match.Groups["host"].Value : null,
                Object = match.Groups["object"].Value,
                Instance = match.Groups["instance"].Success ? match.Groups["instance"].Value : null,
                Counter = match.Groups["counter"].Value
            };
        }

        /// <summary>
        /// The counter path with its instance, on the given host or without host when null.
        /// </summary>
        public string GetFullInstanceName(string hostName)
        {
            var host = string.IsNullOrEmpty(hostName) ? "" : @"\\" + hostName;
            // A null instance is left out; an empty one, parsed from "()", is written back as
            // "()".
            var instance = Instance == null ? "" : "(" + Instance + ")";
            return $@"{host}\{Object}{instance}\{Counter}";
        }

        /// <summary>
        /// The counter path without host and instance: \object\counter.
        /// </summary>
        public string GetTemplateFullName()
        {
            return $@"\{Object}\{Counter}";
        }

        public PerformanceCounterInstance GetInstanceObject()
        {
            // ':' separates the instance parts; an empty instance object is returned when Create
            // gives null.
            return PerformanceCounterInstance.Create(Instance, ':') ?? new PerformanceCounterInstance();
        }
    }
}
