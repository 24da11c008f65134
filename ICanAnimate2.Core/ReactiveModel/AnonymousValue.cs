/*
 * Presents a pair of delegates as a readable reactive value. The getter supplies Current on every
 * read, and the listen delegate registers a change callback that lives until the cancellation
 * token fires.
 */
using System;
using System.Threading;

namespace ICanAnimate2.ReactiveModel
{
    public class AnonymousValue<T> : IValueRead<T>
    {
        Func<T> current;
        Action<CancellationToken, Action> listen;

        public AnonymousValue(Func<T> current, Action<CancellationToken, Action> listen)
        {
            if (current == null)
                throw new ArgumentNullException("current");
            if (listen == null)
                throw new ArgumentNullException("listen");

            this.current = current;
            this.listen = listen;
        }

        public T Current { get { return this.current(); } }

        public void Listen(CancellationToken lifetime, Action handler)
        {
            this.listen(lifetime, handler);
        }

        public void LatestValue(CancellationToken lifetime, Action<T> handler)
        {
            // The handler runs once right away, then after every notification, reading Current
            // fresh each time.
            handler(this.Current);
            this.listen(lifetime, () => handler(this.Current));
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            var lifetimeSource = new CancellationTokenSource();

            this.Listen(lifetimeSource.Token, () => observer.OnNext(Current));

            // Disposing cancels the listen lifetime. Subscribe pushes no initial value.
            return System.Reactive.Disposables.Disposable.Create(() => lifetimeSource.Cancel());
        }
    }
}
