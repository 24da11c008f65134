using System;
using System.Collections.Specialized;
using System.Threading;

namespace ICanAnimate2
{
    /// <summary>
    /// Calls onChange with each CollectionChanged of collection until lifetime is cancelled.
    /// </summary>
    public static class CollectionObserver
    {
        public static void Watch(INotifyCollectionChanged collection, CancellationToken lifetime, Action<NotifyCollectionChangedEventArgs> onChange)
        {
            EventObserver.Listen<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(lifetime,
                adder: h => collection.CollectionChanged += h,
                remover: h => collection.CollectionChanged -= h,
                handler: onChange);
        }
    }
}
