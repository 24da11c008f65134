/*
 * What the event-to-command behaviour (Behaviours.EventCommand) hands to a command: the event's
 * arguments, and the element that raised it. Every EventParameters is also an SCommandArgs, so a
 * command may read it as either.
 */
using System;

namespace MvvmLib
{
    public class SCommandArgs
    {
        public SCommandArgs(EventArgs eventArgs)
        {
            EventArgs = eventArgs;
        }

        public EventArgs EventArgs { get; private set; }
    }

    public class EventParameters : SCommandArgs
    {
        public EventParameters(object sender, EventArgs eventArgs)
            : base(eventArgs)
        {
            Sender = sender;
        }

        /// <summary>
        /// The element the behaviour is attached to, so positions can be taken relative to it.
        /// </summary>
        public object Sender { get; private set; }
    }
}
