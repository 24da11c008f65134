using System;
using System.Threading;
using ICanAnimate2.WpfHelpers;

namespace ICanAnimate2
{
    /// <summary>
    /// Attaches a handler to an event for as long as lifetime runs: the handler is removed when
    /// lifetime is cancelled. The handler receives only the event arguments.
    /// </summary>
    public static class EventObserver
    {
        public static void Listen<THandler, TArgs>(CancellationToken lifetime, Action<THandler> adder, Action<THandler> remover, Action<TArgs> handler)
            where THandler : Delegate
        {
            var eventHandler = (THandler)ToHandler(typeof(THandler), handler);
            adder(eventHandler);
            lifetime.Register(() => remover(eventHandler));
        }

        /// <summary>
        /// Attaches to the event of target named eventName, whatever its handler type.
        /// </summary>
        public static void Listen<TArgs>(CancellationToken lifetime, object target, string eventName, Action<TArgs> handler)
        {
            var eventInfo = target.GetType().GetEvent(eventName);
            EventLifetime.ListenWithDelegate(lifetime, target, eventName, ToHandler(eventInfo.EventHandlerType, handler));
        }

        /// <summary>
        /// A delegate of handlerType, (object sender, args), that calls handler with args.
        /// </summary>
        private static Delegate ToHandler<TArgs>(Type handlerType, Action<TArgs> handler)
        {
            if (handler == null) throw new ArgumentNullException("handler");

            return Delegate.CreateDelegate(handlerType, new Forwarder<TArgs>(handler), "Invoke");
        }

        private class Forwarder<TArgs>
        {
            private readonly Action<TArgs> handler;

            public Forwarder(Action<TArgs> handler)
            {
                this.handler = handler;
            }

            public void Invoke(object sender, TArgs args)
            {
                handler(args);
            }
        }
    }
}
