/*
 * Lets callers subscribe to a relation with a plain callback by wrapping it in a listener object.
 */
using System;

using Relational2.Implementation;

namespace Relational2
{
    /// <summary>
    /// Register for notifications on change.
    /// </summary>
    public static class SubscriptionExtensions
    {
        /// <summary>
        /// Subscribe to a relation for changes using a callback.
        /// </summary>
        /// <param name="relation">Relation to subscribe to.</param>
        /// <param name="onChange">The callback to call when changes occur.</param>
        /// <returns>An IDisposable that will unregister the callback when disposed.</returns>
        public static IDisposable Subscribe(this Relation relation, Action<RelationChange> onChange)
        {
            // Unsubscribing goes through the IDisposable returned by the relation. For a Table,
            // onChange is first called at once with every current tuple as added.
            return relation.Subscribe(new AnonymousListener(onChange));
        }
    }
}
