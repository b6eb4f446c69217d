using System.Collections.Generic;
using System.Linq;

namespace DalmeLio.Core.Misc
{
    public static class EnumerableExtensions
    {
        /// <summary>True when the sequence exists and holds at least one element.</summary>
        public static bool HasAny<T>(this IEnumerable<T> source) => source != null && source.Any();
    }
}
