using System.Collections.Generic;
using System.Linq;

namespace LanroLia.PerformanceManagement.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Checks whether an enumerable is null or empty.
        /// </summary>
        /// <remarks>An optimized version of 'input == null or input.Count() == 0' </remarks>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            // Any() stops at the first element, so a lazy sequence is never enumerated in full.
            return enumerable == null || !enumerable.Any();
        }
    }
}
