/*
 * Turns a lambda into an IDisposable so views can return combined unsubscribe actions.
 */
using System;

namespace Relational2.Implementation
{
    /// <summary>
    /// Simple wrapper around Dispose lambda.
    /// </summary>
    internal class AnonymousDisposable : IDisposable
    {
        private Action onDispose;

        public AnonymousDisposable(Action onDispose)
        {
            this.onDispose = onDispose;
        }

        public void Dispose()
        {
            // A null action makes Dispose do nothing, and each call runs the action again.
            if (onDispose != null) onDispose();
        }
    }
}
