/*
 * Turns an action into an IDisposable that runs the action only on the first Dispose call, and
 * offers a shared instance whose disposal does nothing.
 */
using System;

namespace ICanAnimate2
{
    public class DelegateDisposable : IDisposable
    {
        private bool disposed = false;
        private Action disposeFunc;

        private static IDisposable nullDisposable = null;

        public DelegateDisposable(Action disposeFunc)
        {
            this.disposeFunc = disposeFunc;

        }

        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set before the action runs, so a repeated call does nothing, even
                // after the action has thrown.
                disposed = true;
                disposeFunc();
            }
        }

        public static IDisposable NullDisposable
        {
            get
            {
                // Built on first access and then reused.
                if (nullDisposable == null)
                    nullDisposable = new DelegateDisposable(() => { });

                return nullDisposable;
            }
        }
    }
}
