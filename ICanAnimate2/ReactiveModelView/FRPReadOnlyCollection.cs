/*
 * Mirrors a list from a stream of change records. Each add, remove or replace record from the
 * constructor's observable is applied to an internal list and then re-raised as a
 * CollectionChanged event, so bound views follow the model. Readers use the IList<T> members,
 * while every member that would edit the list throws, which leaves the stream as the only writer.
 * Dispose disposes the elements that implement IDisposable and empties the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using ICanAnimate2.ReactiveModel;

namespace ICanAnimate2.ReactiveModelView
{
    public class FRPReadOnlyCollection<T> : IList<T>, INotifyCollectionChanged, IDisposable
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Makes Dispose do its work once; a second call finds the flag set and does nothing.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Backing store whose positions match the indices carried by the change records.
        /// </summary>
        private List<T> items = new List<T>();

        public FRPReadOnlyCollection(IObservable<CollectionChange<T>> changes)
        {
            // Each record is applied before its notification is raised, so handlers already see
            // the updated list and Count.
            changes.Subscribe(e =>
            {
                if (e is ItemAdded<T>)
                {
                    var cast = (ItemAdded<T>)e;
                    // An index equal to Count appends. With three items, index 3 adds at the end,
                    // while index 4 is dropped with no notification.
                    if (cast.Index <= items.Count)
                    {
                        items.Insert(cast.Index, cast.Item);
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, cast.Item, cast.Index));
                    }
                }
                else if (e is ItemRemoved<T>)
                {
                    var cast = (ItemRemoved<T>)e;
                    // Only the index of an existing item is removed. With three items, 0 to 2 work
                    // and 3 is dropped.
                    if (items.Count > cast.Index)
                    {
                        // The item is read before RemoveAt so that the Remove notification can
                        // carry the object that left the list.
                        var currentItem = items[cast.Index];
                        items.RemoveAt(cast.Index);
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, currentItem, cast.Index));
                    }
                }
                else if (e is ItemChanged<T>)
                {
                    var cast = (ItemChanged<T>)e;
                    items[cast.Index] = cast.NewValue;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, cast.NewValue, cast.Index));
                }
            });
        }

        public void Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                // The collection treats its elements as owned and disposes each one that
                // implements IDisposable before clearing.
                foreach (var item in items)
                {
                    if (item is IDisposable)
                    {
                        ((IDisposable)item).Dispose();
                    }
                }
                items.Clear();
            }
        }

        private void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // With no handler attached, the change is applied without notice.
            if (CollectionChanged != null)
            {
                CollectionChanged(this, args);
            }
        }

        #region IList<T>

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            // Edits through the list interface are refused; changes come only from the stream.
            throw new InvalidOperationException("Collection is read only");
        }

        public void RemoveAt(int index)
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public T this[int index]
        {
            get
            {
                return items[index];
            }
            set
            {
                throw new InvalidOperationException("Collection is read only");
            }
        }

        public void Add(T item)
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public void Clear()
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public bool Contains(T item)
        {
            return items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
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
                return true;
            }
        }

        public bool Remove(T item)
        {
            throw new InvalidOperationException("Collection is read only");
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
        #endregion
    }
}
