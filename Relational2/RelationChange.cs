/*
 * Carries one change notification as two lists, tuples added and tuples removed, which a Table
 * builds and passes to every listener's OnChange. The static helpers build the common shapes:
 * additions only, removals only, or a replacement recorded as one removal plus one addition.
 */
using System.Collections.Generic;
using System.Linq;

namespace Relational2
{
    /// <summary>
    /// A structure that describes a single change to a relation over time.
    /// </summary>
    public class RelationChange
    {
        private readonly List<RTuple> itemsAdded = new List<RTuple>();
        /// <summary>
        /// Gets the items added by the change.
        /// </summary>
        public IEnumerable<RTuple> ItemsAdded
        {
            get { return itemsAdded; }
        }

        private readonly List<RTuple> itemsRemoved = new List<RTuple>();
        /// <summary>
        /// Gets the items removed by the change.
        /// </summary>
        public IEnumerable<RTuple> ItemsRemoved
        {
            get { return itemsRemoved; }
        }

        /// <summary>
        /// Construct a RelationChange.
        /// </summary>
        /// <param name="itemsAdded">Items added by the change.</param>
        /// <param name="itemsRemoved">Items removed by the change.</param>
        public RelationChange(IEnumerable<RTuple> itemsAdded, IEnumerable<RTuple> itemsRemoved)
        {
            // Copying into new lists fixes the contents at construction, so later changes to the
            // caller's collections, or re-enumerating a lazy sequence, cannot alter a change
            // already sent. A null argument throws ArgumentNullException.
            this.itemsAdded = new List<RTuple>(itemsAdded);
            this.itemsRemoved = new List<RTuple>(itemsRemoved);
        }

        /// <summary>
        /// Produce a new change that describes only addition of items.
        /// </summary>
        /// <param name="items">Items to perform as added items.</param>
        /// <returns>A new change that describes only addition of items.</returns>
        public static RelationChange AddedChange(params RTuple[] items)
        {
            // Because of params, callers can pass one tuple or an array, as Table.Delete does with
            // RemovedChange(removedItems.ToArray()).
            return new RelationChange(items, Enumerable.Empty<RTuple>());
        }

        /// <summary>
        /// Produce a new change that describes only removal of items.
        /// </summary>
        /// <param name="items">Items to perform as removed items.</param>
        /// <returns>A new change that describes only removal of items.</returns>
        public static RelationChange RemovedChange(params RTuple[] items)
        {
            return new RelationChange(Enumerable.Empty<RTuple>(), items);
        }

        /// <summary>
        /// Produce a new change that describes replacement of items.
        /// </summary>
        /// <param name="oldItem">Item being replaced by <c>newItem</c>.</param>
        /// <param name="newItem">Item <c>oldItem</c> is being replaced with.</param>
        /// <returns>A new change that describes replacement of one item with another by first removing <c>oldItem</c> then adding <c>newItem</c>.</returns>
        public static RelationChange ReplaceChange(dynamic oldItem, dynamic newItem)
        {
            // The dynamic arguments are converted to RTuple at run time, and a null item leaves its
            // list empty. The new item goes in the added list and the old one in the removed list.
            RTuple oldTuple = oldItem, newTuple = newItem;
            return new RelationChange(
                newTuple == null ? Enumerable.Empty<RTuple>() : Enumerable.Repeat(newTuple, 1),
                oldTuple == null ? Enumerable.Empty<RTuple>() : Enumerable.Repeat(oldTuple, 1));
        }
    }
}
