/*
 * Keeps a list that changes only through an incoming stream, while edits made through its list
 * interfaces are sent out as requests instead of being applied. Add, Insert, Remove, RemoveAt,
 * Clear and the indexer setter publish NotifyCollectionChangedEventArgs on ExternalChanges.
 * Whoever subscribes there decides what happens and feeds the outcome back through the
 * constructor's observable. Only Add and Remove events on that input edit the list, each followed
 * by a CollectionChanged event, so an edit request leaves the list unchanged unless it comes back
 * as one of those.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ICanAnimate2.ReactiveModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ICanAnimate2.ReactiveModelView
{
    public class FRPReadWriteCollection : IList<object>, IList, INotifyCollectionChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Stream of edit requests made through the list members; the model subscribes here to see
        /// them.
        /// </summary>
        public IObservable<NotifyCollectionChangedEventArgs> ExternalChanges
        {
            get
            {
                return externalChanges;
            }
        }

        private List<object> items = new List<object>();
        /// <summary>
        /// Requests go out synchronously to the current subscribers; one published with no
        /// subscriber is lost.
        /// </summary>
        private Subject<NotifyCollectionChangedEventArgs> externalChanges = new Subject<NotifyCollectionChangedEventArgs>();

        public FRPReadWriteCollection(IObservable<NotifyCollectionChangedEventArgs> changes)
        {
            changes.Subscribe(args =>
            {
                if (args.Action == NotifyCollectionChangedAction.Add)
                {
                    // NewItems is a non-generic list, so it is copied into a typed list for
                    // InsertRange.
                    var newItems = new List<object>();
                    foreach (var newItem in args.NewItems)
                    {
                        newItems.Add(newItem);
                    }

                    // The incoming index is clamped into 0..Count. An unknown index of -1 inserts
                    // at the front, and index 5 on a two-item list appends at 2.
                    var index = args.NewStartingIndex;
                    if (index < 0)
                    {
                        index = 0;
                    }
                    if (index > items.Count)
                    {
                        index = items.Count;
                    }

                    items.InsertRange(index, newItems);
                    // The notification reports the clamped index, so listeners see where the items
                    // actually went.
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, args.NewItems, index));
                }
                else if (args.Action == NotifyCollectionChangedAction.Remove)
                {
                    // Items are found by equality, not by the event's index. One Remove event is
                    // raised per item, with the index it had at that moment. Removing A and B from
                    // [A, B, C] raises A at 0, then B at 0. An item not in the list is skipped.
                    foreach (var oldItem in args.OldItems)
                    {
                        int oldIndex = items.IndexOf(oldItem);
                        if (oldIndex < 0)
                        {
                            continue;
                        }
                        items.RemoveAt(oldIndex);
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItem, oldIndex));
                    }
                }
            });
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }

        #region IList<T>

        public int IndexOf(object item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, object item)
        {
            // The index is passed through unchecked here; it is clamped only when the change comes
            // back on the input.
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void RemoveAt(int index)
        {
            // An index outside the list is ignored. Otherwise the request carries the item now at
            // that index, because the input side removes by equality.
            if (index >= 0 && index < items.Count)
            {
                externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items[index], index));
            }
        }

        public object this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                var oldValue = items[index];
                // The request carries both the new and the old value, but the input handler
                // applies only Add and Remove, so the list stays the same unless the model answers
                // with those.
                externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldValue, index));
            }
        }

        public void Add(object item)
        {
            // Passing Count as the index asks for the item to be appended.
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, items.Count));
        }

        public void Clear()
        {
            // One Remove request lists a snapshot copy of every item. When it comes back, the
            // input handler removes the items one by one and raises one notification for each.
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items.ToList()));
        }

        public bool Contains(object item)
        {
            return items.Contains(item);
        }

        public void CopyTo(object[] array, int arrayIndex)
        {
            items.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public bool Remove(object item)
        {
            // IndexOf gives -1 for an absent item; the input handler ignores the index and skips
            // items it cannot find.
            externalChanges.OnNext(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, items.IndexOf(item)));
            return true;
        }

        public IEnumerator<object> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }

        int IList.Add(object value)
        {
            Add(value);
            return items.Count;
        }

        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        void IList.Remove(object value)
        {
            Remove(value);
        }
        #endregion

        #region ICollection
        public void CopyTo(Array array, int index)
        {
            // Copying through an array lets the untyped Array overload fill any compatible array
            // type.
            items.ToArray().CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        public object SyncRoot
        {
            get
            {
                return this;
            }
        }
        #endregion
    }
}
