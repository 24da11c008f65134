using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;

namespace ICanAnimate2.ReactiveModel
{
    /// <summary>
    /// A reactive property: a subscriber gets the current value at once and then every change.
    /// Setting a value equal to the current one notifies nobody.
    /// </summary>
    public class Value<T> : IValueRead<T>
    {
        private T current;
        private readonly Subject<T> changes = new Subject<T>();

        public Value(T initial)
        {
            this.current = initial;
        }

        public T Current
        {
            get { return this.current; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.current, value))
                    return;
                this.current = value;
                this.changes.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(this.current);
            return this.changes.Subscribe(observer);
        }

        public void Listen(CancellationToken lifetime, Action handler)
        {
            this.LatestValue(lifetime, x => handler());
        }

        public void LatestValue(CancellationToken lifetime, Action<T> handler)
        {
            this.Subscribe(handler, lifetime);
        }

        /// <summary>
        /// A read-only value that reads selector(Current) and follows this one.
        /// </summary>
        public IValueRead<TResult> Select<TResult>(Func<T, TResult> selector)
        {
            return new AnonymousValue<TResult>(() => selector(this.Current), this.Listen);
        }
    }
}
