using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Null-safe emptiness checks of sequences.
/// </summary>
public static class CollectionHelpers
{
    /// <summary>True when the sequence is not null and has at least one element.</summary>
    public static bool IsAny<T>(IEnumerable<T> items)
    {
        return items != null && items.Any();
    }

    /// <summary>Same as IsAny.</summary>
    public static bool Any<T>(IEnumerable<T> items)
    {
        return IsAny(items);
    }
}
