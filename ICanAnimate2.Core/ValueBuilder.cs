/*
 * Builds reactive Value cells that follow an observable, a one-row relation or two other values,
 * with every subscription tied to the lifetime token.
 */
using System;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using Relational2;
using System.Threading;

namespace ICanAnimate2
{
    public static class ValueBuilder
    {
        public static Value<T> FromObservable<T>(
            CancellationToken lifetime,
            IObservable<T> source, 
            T initialValue)
        {
            var result = new Value<T>(initialValue);

            source.Subscribe(value =>
                {
                    result.Current = value;
                },
                lifetime);
            return result;
        }

        public static Value<T> FromSingleRelation<T>(
            CancellationToken lifetime,
            Relation relation,
            string column, 
            T initialValue)
        {
            var result = new Value<T>(initialValue);

            if (relation.Tuples.Any())
            {
                // The initial value comes from the first tuple, if there is one, and replaces
                // initialValue; the cast fails if the column holds another type.
                result.Current = (T)relation.Tuples.First().Get(column);
            }

            RelationObserver.RelationSubscribe(lifetime, relation, change =>
                {
                    // Each added tuple overwrites Current, so when one change adds several tuples
                    // the last one wins; removals leave the value as it is.
                    foreach (var added in change.ItemsAdded)
                    {
                        result.Current = (T)added.Get(column);
                    }
                });
            return result;
        }

        public static Value<TOut> Merge<T1, T2, TOut>(
            CancellationToken lifetime,
            Value<T1> value1,
            Value<T2> value2,
            Func<T1, T2, TOut> mergeFunc)
        {
            var result = new Value<TOut>(mergeFunc(value1.Current, value2.Current));
            value1.LatestValue(lifetime, x=>
                {
                    // Both inputs are re-read instead of using x, so the result reflects both
                    // current values at the time of the change.
                    result.Current = mergeFunc(value1.Current, value2.Current);
                });

            value2.LatestValue(lifetime, x =>
            {
                result.Current = mergeFunc(value1.Current, value2.Current);
            });
            return result;
        }
    }
}
