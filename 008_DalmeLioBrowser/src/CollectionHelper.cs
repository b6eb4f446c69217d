using System.Collections.Generic;
using System.Linq;

namespace DalmeLio.Browser
{
    public static class CollectionHelper
    {
        /// <summary>
        /// False for null as well as for an empty sequence.
        /// </summary>
        public static bool Any<T>(IEnumerable<T> source)
        {
            return source != null && source.Any();
        }
    }
}
