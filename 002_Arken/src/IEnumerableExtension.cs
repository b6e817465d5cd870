using System.Collections.Generic;

/// <summary>
/// Sequence helpers called by their class name. ToList is deliberately not an extension method,
/// so it never competes with System.Linq's ToList in files that use both.
/// </summary>
public static class IEnumerableExtension
{
    /// <summary>
    /// A new list holding the items in order; a null sequence gives an empty list.
    /// </summary>
    public static List<T> ToList<T>(IEnumerable<T> items)
    {
        return items == null ? new List<T>() : new List<T>(items);
    }
}
