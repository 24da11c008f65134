/*
 * Holds one shared item behind a lock. Setting a new item disposes the old one if it is
 * IDisposable, so a value taken from Get may be disposed by a later Set on another thread.
 */
using System;

namespace ICanAnimate2
{
    public class ThreadSafeBuffer<T> where T : class
    {
        private T item;

        public ThreadSafeBuffer()
        {
        }

        public void Set(T newValue)
        {
            lock (this)
            {
                if (item != null && item is IDisposable)
                {
                    ((IDisposable)item).Dispose();
                }
                item = newValue;
            }
        }

        public T Get()
        {
            lock (this)
            {
                return item;
            }
        }
    }
}
