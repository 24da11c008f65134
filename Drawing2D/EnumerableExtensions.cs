/*
 * Sequence helpers for the renderers.
 */
using System.Collections.Generic;

namespace Drawing2D;

public static class EnumerableExtensions
{
    /// <summary>Cuts the sequence into pieces of size items; the last piece holds what is left.</summary>
    public static IEnumerable<IEnumerable<T>> Split<T>(this IEnumerable<T> source, int size)
    {
        var piece = new List<T>(size);
        foreach (var item in source)
        {
            piece.Add(item);
            if (piece.Count == size)
            {
                yield return piece;
                piece = new List<T>(size);
            }
        }
        if (piece.Count > 0)
        {
            yield return piece;
        }
    }
}
