// Stand-in for the MVVM helper library's event-to-command parameter (the sender and the event's arguments).
using System;

namespace MvvmLib
{
    /// <summary>
    /// What a command bound to a routed event receives: the element that raised the event and the
    /// event's arguments.
    /// </summary>
    public class EventParameters
    {
        public EventParameters(object sender, EventArgs eventArgs)
        {
            Sender = sender;
            EventArgs = eventArgs;
        }

        public object Sender { get; private set; }

        public EventArgs EventArgs { get; private set; }
    }
}
