/*
 * Adds ForEach to any IEnumerable, running the action on each item in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace ICanAnimate2
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration)
            {
                action(item);
            }
        }
    }
}
