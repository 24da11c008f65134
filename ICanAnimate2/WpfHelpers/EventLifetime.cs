using System;
using System.Threading;

namespace ICanAnimate2.WpfHelpers
{
    /// <summary>
    /// Attaches a delegate to the event of target named eventName, and removes it when lifetime is
    /// cancelled.
    /// </summary>
    public static class EventLifetime
    {
        public static void ListenWithDelegate(CancellationToken lifetime, object target, string eventName, Delegate handler)
        {
            var eventInfo = target.GetType().GetEvent(eventName);
            if (eventInfo == null) throw new ArgumentException("No event " + eventName + " on " + target.GetType(), "eventName");

            eventInfo.AddEventHandler(target, handler);
            lifetime.Register(() => eventInfo.RemoveEventHandler(target, handler));
        }
    }
}
