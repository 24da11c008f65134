using System;

namespace ICanAnimate2
{
    /// <summary>
    /// Holds a shared resource for its user; disposing runs the release action once.
    /// </summary>
    public class ResourceRef<T> : IDisposable
    {
        private Action release;

        public T Value { get; private set; }

        public ResourceRef(T value, Action release)
        {
            this.Value = value;
            this.release = release;
        }

        public void Dispose()
        {
            var r = this.release;
            this.release = null;
            if (r != null)
                r();
        }
    }
}
