/*
 * Keeps a hash set of items and announces mutations as SetDelta values on ChangesOut. Deltas
 * pushed into ChangesIn are applied to the set, removals before additions, and then forwarded to
 * ChangesOut. Add, Remove and Clear edit the set directly and publish to ChangesOut without going
 * through ChangesIn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Collections.Concurrent;

namespace ICanAnimate2.ReactiveModel
{
    public class ObservableSet<T> : IEnumerable<T>
    {
        public IObservable<SetDelta> ChangesOut { get { return this.changesOut; } }
        public IObserver<SetDelta> ChangesIn { get { return this.changesIn; } }

        HashSet<T> items = new HashSet<T>();

        Subject<SetDelta> changesOut = new Subject<SetDelta>();
        Subject<SetDelta> changesIn = new Subject<SetDelta>();

        public ObservableSet()
        {
            this.changesIn.Subscribe(delta =>
            {
                // Because removals run first, an item listed in both RemovedItems and AddedItems
                // ends up in the set.
                foreach (T v in delta.RemovedItems)
                    this.items.Remove(v);

                foreach (T w in delta.AddedItems)
                    this.items.Add(w);

                this.changesOut.OnNext(delta);
            });
        }

        public void ReplaceWith(IEnumerable<T> newItems)
        {
            // The current items are snapshotted with ToList because the ChangesIn handler modifies
            // items while iterating this delta's lists.
            this.ChangesIn.OnNext(new SetDelta(newItems.ToList(), this.items.ToList()));
        }

        public int Count { get { return items.Count; } }

        public void Clear()
        {
            var delta = new SetDelta(new List<object>(), this.items);

            items.Clear();

            this.changesOut.OnNext(delta);
        }

        public void Add(T item)
        {
            items.Add(item);
            // A delta is published even when the set is unchanged, as when adding an item already
            // present.
            this.changesOut.OnNext(SetDelta.SingleAdded(item));
        }

        public void Remove(T item)
        {
            items.Remove(item);
            this.changesOut.OnNext(SetDelta.SingleRemoved(item));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
