/*
 * Keeps an IList mirroring an ObservableCollection. Each target item is made by the constructor
 * function from the source item at the same index. Every collection change is replayed on the
 * target at the same indexes until the lifetime is cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;

namespace ICanAnimate2.WpfHelpers
{
    public static class ObservableCollectionBinding
    {
        public static void Bind<TSource, TResult>(CancellationToken lifetime, ObservableCollection<TSource> source, IList target, Func<TSource, TResult> constructor)
        {
            target.Clear();
            // Subscribing before the initial Reset fill means changes raised afterward apply to a
            // target that already matches the source.
            ObserveCollectionChanged(lifetime, source, args => HandleCollectionEvent<TSource, TResult>(args, source, target, constructor));
            HandleCollectionEvent<TSource, TResult>(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset), source, target, constructor);
        }

        private static void HandleCollectionEvent<TSource, TResult>(NotifyCollectionChangedEventArgs args, ObservableCollection<TSource> source, IList target, Func<TSource, TResult> constructor)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddRange(target, args.NewStartingIndex, args.NewItems.Cast<TSource>().Select(constructor));
                    break;

                case NotifyCollectionChangedAction.Remove:
                    RemoveRange(target, args.OldStartingIndex, args.OldItems.Count); 
                    break;

                case NotifyCollectionChangedAction.Replace:
                    RemoveRange(target, args.OldStartingIndex, args.OldItems.Count);
                    AddRange(target, args.NewStartingIndex, args.NewItems.Cast<TSource>().Select(constructor));
                    break;

                case NotifyCollectionChangedAction.Move:
                    // A move is applied as a removal plus a fresh insertion, so the moved item is
                    // rebuilt by the constructor. Example: moving b to index 2 in [a, b, c] turns
                    // target [A, B, C] into [A, C, B'], where B' is a new object.
                    RemoveRange(target, args.OldStartingIndex, args.OldItems.Count);
                    AddRange(target, args.NewStartingIndex, args.NewItems.Cast<TSource>().Select(constructor));
                    break;

                case NotifyCollectionChangedAction.Reset:
                    target.Clear();
                    // Reset ignores the event's item lists and rebuilds the whole target from the
                    // current source.
                    AddRange(target, 0, source.Select(constructor));
                    break;
            }
        }

        private static void ObserveCollectionChanged<TSource>(CancellationToken lifetime, ObservableCollection<TSource> collection, Action<NotifyCollectionChangedEventArgs> onEvent)
        {
            EventObserver.Listen<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(lifetime,
                adder: h => collection.CollectionChanged += h,
                remover: h => collection.CollectionChanged -= h,
                handler: onEvent);
        }

        private static void AddRange(IList targetList, int startIndex, IEnumerable items)
        {
            var index = startIndex;
            foreach(var item in items)
            {
                // Inserting at increasing indexes keeps the new items in their source order.
                targetList.Insert(index, item);
                ++index;
            }
        }

        private static void RemoveRange(IList targetList, int startIndex, int count)
        {
            for(int i = 0; i < count; ++i)
            {
                // Each removal shifts later items down, so the same index is removed count times.
                // Example: removing 2 at index 1 from [A, B, C, D] removes B, then C, leaving [A,
                // D].
                targetList.RemoveAt(startIndex);
            }
        }
    }
}
