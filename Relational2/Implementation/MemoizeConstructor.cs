/*
 * Copies a relation's current tuples into a table, then keeps the table in step by replaying later
 * changes until the returned subscription is disposed.
 */
using System;
using System.Linq;

namespace Relational2.Implementation
{
    /// <summary>
    /// Helper class for MemoizeTo.
    /// </summary>
    public static class MemoizeConstructor
    {
        public static IDisposable MemoizeTo(Relation source, Table target)
        {
            // Subscribing replays the current tuples as added, which copies them in.
            return source.Subscribe(change =>
                {
                    // Removals run before additions, so a change that removes and re-adds an equal
                    // tuple leaves it in the table.
                    change.ItemsRemoved.ToList().ForEach(tuple => target.Delete(x => tuple.Equals(x)));
                    change.ItemsAdded.ToList().ForEach(tuple => target.Insert(tuple));
                });
        }
    }
}
