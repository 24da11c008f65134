/*
 * Adapts a lambda to RelationChangeListener so views can subscribe with inline handlers.
 */
using System;

namespace Relational2.Implementation
{
    /// <summary>
    /// Simple implementation of RelationChangeListener containing lambda.
    /// </summary>
    internal class AnonymousListener : RelationChangeListener
    {
        private Action<RelationChange> onChange;

        /// <summary>
        /// Setups listener instance.
        /// </summary>
        /// <param name="onChange">Lambda</param>
        public AnonymousListener(Action<RelationChange> onChange)
        {
            this.onChange = onChange;
        }

        public void OnChange(RelationChange change)
        {
            // A null lambda makes OnChange a no-op; otherwise the change is handed over as
            // received.
            if (onChange != null) onChange(change);
        }
    }
}
