/*
 * Exposes a relation as a view-model output of type T. Each tuple added to the relation emits its
 * first cell's value cast to T. If the relation already holds tuples, the stream is primed with
 * the first cell, so subscribers start with a value.
 */
using ICanAnimate2;
using Relational2;
using System;
using System.Linq;
using System.Reactive.Linq;

namespace ICanAnimate2.ReactiveModelView
{
    public static class RelationalVM
    {
        public static void RegisterOutput<T>(FRPViewModel vm, string property, Relation relation)
        {
            IObservable<T> output = Observable.Create<T>(observer => relation.Subscribe(x =>
            {
                foreach (var tuple in x.ItemsAdded)
                {
                    // The cast throws InvalidCastException if the first cell does not hold a T.
                    observer.OnNext((T)tuple.Values.First().Value);
                }
            }));

            if (relation.Tuples.Any())
            {
                output = output.Prime(relation.FirstCellOrDefault<T>());
            }

            vm.RegisterOutput<T>(property, output);
        }
    }
}
