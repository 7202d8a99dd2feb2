// Stand-in for the MVVM helper library's command argument that carries an event's arguments.
using System;

namespace MvvmLib
{
    /// <summary>
    /// What a command bound to an event receives: the event's arguments.
    /// </summary>
    public class SCommandArgs
    {
        public SCommandArgs(EventArgs eventArgs)
        {
            EventArgs = eventArgs;
        }

        public EventArgs EventArgs { get; private set; }
    }
}
