/*
 * Builds cache key strings by joining a CacheKey value and its parts with underscores, and throws
 * when any part is null.
 */
using System;
using System.Linq;

namespace DalmeLio.Models.Constants
{
    public static class CachePrefix
    {
        public static string GetKey(this CacheKey key, params object[] subKeys)
        {
            if (subKeys.Any(c => c == null))
            {
                throw new Exception("Cache key part cannot be null");
            }

            var prefix = $"{key}_{string.Join("_", subKeys.Select(c => c.ToString()))}";

            // With no parts the key keeps its trailing underscore ("Foo_"); otherwise edge
            // underscores and spaces are trimmed ("Foo_1_a " becomes "Foo_1_a").
            if (subKeys != null && subKeys.Any())
            {
                prefix = prefix.Trim(new[] {'_', ' '});
            }

            return prefix;
        }
    }
}
