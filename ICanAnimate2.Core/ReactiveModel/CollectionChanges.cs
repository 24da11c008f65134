/*
 * Describes edits to an indexed collection as records that share an abstract base: an item added,
 * removed, or replaced at a position. A Rx operator maps a stream of these records through an
 * element transform. Transform keeps each record's kind and index and converts only the carried
 * item, so a consumer can mirror a source list as a list of derived values.
 */
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace ICanAnimate2.ReactiveModel
{
    public abstract class CollectionChange<T>
    {
        /// <summary>
        /// Only derived types can construct this, but Transform recognises just the three below;
        /// any other subclass makes it throw.
        /// </summary>
        protected CollectionChange()
        {
        }
    }

    public class ItemAdded<T> : CollectionChange<T>
    {
        public T Item { get; private set; }
        public int Index { get; private set; }

        public ItemAdded(T item, int index)
        {
            this.Item = item;
            this.Index = index;
        }
    }

    public class ItemRemoved<T> : CollectionChange<T>
    {
        public T Item { get; private set; }
        public int Index { get; private set; }

        public ItemRemoved(T item, int index)
        {
            this.Item = item;
            this.Index = index;
        }
    }

    public class ItemChanged<T> : CollectionChange<T>
    {
        public T NewValue { get; private set; }
        public int Index { get; private set; }

        public ItemChanged(T newValue, int index)
        {
            this.NewValue = newValue;
            this.Index = index;
        }
    }

    public static class CollectionChangeExtensions
    {
        public static IObservable<CollectionChange<TResult>> Transform<TSource, TResult>(this IObservable<CollectionChange<TSource>> source, Func<TSource, TResult> transformElement)
        {
            // Records are matched by runtime type and rebuilt around the transformed item. For
            // example, ItemRemoved("ab", 2) with s => s.Length becomes ItemRemoved(2, 2). An
            // unrecognised subclass throws inside the selector, which Select reports as OnError on
            // the resulting stream.
            return source.Select(e =>
            {
                if (e is ItemAdded<TSource>)
                {
                    var x = (ItemAdded<TSource>)e;
                    return (CollectionChange<TResult>)new ItemAdded<TResult>(transformElement(x.Item), x.Index);
                }
                else if (e is ItemRemoved<TSource>)
                {
                    var x = (ItemRemoved<TSource>)e;
                    // The removed item is transformed as well, so transformElement also runs on
                    // values leaving the collection.
                    return (CollectionChange<TResult>)new ItemRemoved<TResult>(transformElement(x.Item), x.Index);
                }
                else if (e is ItemChanged<TSource>)
                {
                    var x = (ItemChanged<TSource>)e;
                    return (CollectionChange<TResult>)new ItemChanged<TResult>(transformElement(x.NewValue), x.Index);
                }
                else
                    throw new ArgumentException("Collection change is of unknown type");
            });
        }
    }
}
