/*
 * Keeps only the strings that double.TryParse accepts and emits them as doubles; strings that fail
 * to parse are dropped without any error.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;

namespace ICanAnimate2.ReactiveModelView
{
    public static class ParsingExtensions
    {
        public static IObservable<double> ToDoubleWhereValid(this IObservable<string> source)
        {
            return source.Where(x =>
            {
                double value;
                return double.TryParse(x, out value);
            }).Select(x => double.Parse(x));
        }
    }
}
