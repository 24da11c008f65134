using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ICanAnimate2.ReactiveModel
{
    /// <summary>
    /// A change of a set: the items added and the items removed. Both lists are copied when the
    /// delta is made, so a live collection passed in may change afterwards; null means none.
    /// </summary>
    public class SetDelta
    {
        public IList<object> AddedItems { get; private set; }
        public IList<object> RemovedItems { get; private set; }

        public SetDelta(IEnumerable added = null, IEnumerable removed = null)
        {
            this.AddedItems = (added == null ? new List<object>() : added.Cast<object>().ToList()).AsReadOnly();
            this.RemovedItems = (removed == null ? new List<object>() : removed.Cast<object>().ToList()).AsReadOnly();
        }

        public static SetDelta SingleAdded(object item)
        {
            return new SetDelta(new[] { item }, null);
        }

        public static SetDelta SingleRemoved(object item)
        {
            return new SetDelta(null, new[] { item });
        }

        /// <summary>
        /// The added items of both deltas and the removed items of both deltas.
        /// </summary>
        public static SetDelta Union(SetDelta first, SetDelta second)
        {
            return new SetDelta(first.AddedItems.Concat(second.AddedItems), first.RemovedItems.Concat(second.RemovedItems));
        }

        /// <summary>
        /// Keeps only the added and removed items that pass the filter.
        /// </summary>
        public SetDelta Where(Func<object, bool> filter)
        {
            return new SetDelta(this.AddedItems.Where(filter), this.RemovedItems.Where(filter));
        }
    }
}
