/*
 * Holds what a drag starts with, the payload and the allowed drop effect, and the constructor
 * replaces an effect of None with Move.
 */
using System.Windows;

namespace DraviDor.ReactiveModelView
{
    public class DragStartData
    {
        public DragDropEffects Effect
        {
            get;
            private set;
        }

        public object DragData
        {
            get;
            private set;
        }

        public DragStartData(DragDropEffects effect, object data)
        {
            Effect = effect == DragDropEffects.None ? DragDropEffects.Move : effect;
            DragData = data;
        }
    }
}
