using System;

namespace LanroLia.PerformanceManagement.Configuration.Counters
{
    /// <summary>
    /// Instance part of a counter path, e.g. "_total", "*" or "parent:child".
    /// </summary>
    public class PerformanceCounterInstance
    {
        public string Name { get; private set; }
        public string Group1 { get; private set; }
        public string Group2 { get; private set; }

        /// <summary>
        /// True for the wildcard instance that stands for all instances.
        /// </summary>
        public bool IsAll => Name == "*";

        /// <summary>
        /// Unlike IsAll, this matches without regard to case, so "_Total" also counts.
        /// </summary>
        public bool IsTotal => string.Equals(Name, "_total", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Splits the instance name at the first group separator; null for no name.
        /// </summary>
        public static PerformanceCounterInstance Create(string name, char groupSeparator)
        {
            if (name == null)
                return null;
            // At most two parts: "parent:child:x" gives Group1 "parent" and Group2 "child:x". An
            // empty name yields no parts, so Group1 falls back to the name.
            var groups = name.Split(groupSeparator, 2, StringSplitOptions.RemoveEmptyEntries);
            return new PerformanceCounterInstance { Name = name, Group1 = groups.Length > 0 ? groups[0] : name, Group2 = groups.Length > 1 ? groups[1] : null };
        }
    }
}
