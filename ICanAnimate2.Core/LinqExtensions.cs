/*
 * Picks the element whose selected key is largest or smallest, returning default(T) for an empty
 * sequence and keeping the earliest element on ties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICanAnimate2
{
    public static class LinqExtensions
    {
        public static T Max<T, TCompare>(IEnumerable<T> collection, Func<T,TCompare> func)
            where TCompare : IComparable<TCompare>
        {
            // The sequence is enumerated several times (Count, First, the loop), so it must yield
            // the same items on each pass.
            if (collection.Count() == 0)
                return default(T);

            if (collection.Count() == 1)
                return collection.First();

            T item = collection.First();
            TCompare value = func(item);
            // The loop starts again at the first item, which never beats itself. Only a strictly
            // greater key replaces the current one, so keys 3, 5, 5 return the first 5.
            foreach (var candidate in collection)
            {
                var candidateValue = func(candidate);
                if (candidateValue.CompareTo(value) > 0)
                {
                    value = candidateValue;
                    item = candidate;
                }
            }

            return item;
        }

        public static T Min<T, TCompare>(IEnumerable<T> collection, Func<T, TCompare> func)
            where TCompare : IComparable<TCompare>
        {
            if (collection.Count() == 0)
                return default(T);

            if (collection.Count() == 1)
                return collection.First();

            T item = collection.First();
            TCompare value = func(item);
            foreach (var candidate in collection)
            {
                var candidateValue = func(candidate);
                // Strictly less, so among equal smallest keys the earliest element is kept.
                if (candidateValue.CompareTo(value) < 0)
                {
                    value = candidateValue;
                    item = candidate;
                }
            }

            return item;
        }
    }
}
