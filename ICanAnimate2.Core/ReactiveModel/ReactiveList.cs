using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ICanAnimate2.ReactiveModel
{
    /// <summary>
    /// An ObservableCollection that also reports each change as a CollectionChange.
    /// </summary>
    public class ReactiveList<T> : ObservableCollection<T>
    {
        private readonly Subject<CollectionChange<T>> changes = new Subject<CollectionChange<T>>();

        /// <summary>
        /// The current items as additions, then every later change.
        /// </summary>
        public IObservable<CollectionChange<T>> Changes()
        {
            return Observable.Create<CollectionChange<T>>(observer =>
            {
                for (int i = 0; i < this.Count; i++)
                    observer.OnNext(new ItemAdded<T>(this[i], i));
                return this.changes.Subscribe(observer);
            });
        }

        /// <summary>
        /// Only the changes made after subscribing.
        /// </summary>
        public IObservable<CollectionChange<T>> FutureChanges()
        {
            return this.changes;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            this.changes.OnNext(new ItemAdded<T>(item, index));
        }

        protected override void RemoveItem(int index)
        {
            T item = this[index];
            base.RemoveItem(index);
            this.changes.OnNext(new ItemRemoved<T>(item, index));
        }

        protected override void SetItem(int index, T item)
        {
            base.SetItem(index, item);
            this.changes.OnNext(new ItemChanged<T>(item, index));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            T item = this[oldIndex];
            base.MoveItem(oldIndex, newIndex);
            this.changes.OnNext(new ItemRemoved<T>(item, oldIndex));
            this.changes.OnNext(new ItemAdded<T>(item, newIndex));
        }

        protected override void ClearItems()
        {
            var items = new T[this.Count];
            this.CopyTo(items, 0);
            base.ClearItems();
            for (int i = items.Length - 1; i >= 0; i--)
                this.changes.OnNext(new ItemRemoved<T>(items[i], i));
        }
    }
}
