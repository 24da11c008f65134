/*
 * Prime merges a single given value into a stream, so subscribers get it along with the stream's
 * items.
 */
using System;
using System.Reactive.Linq;

namespace ICanAnimate2
{
    public static class ICAObservableExtensions
    {
        public static IObservable<T> Prime<T>(this IObservable<T> stream, T value)
        {
            return Observable.Repeat(value, 1).Merge(stream);
        }
    }
}
