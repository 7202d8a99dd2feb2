/*
 * Dispatches on an object's exact runtime type. Each chained Case runs only when T equals
 * GetType(), so base classes and interfaces never match, and a null argument throws in the
 * constructor.
 */
using System;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class SwitchType
    {
        private object o;
        private Type type;

        public SwitchType(object o)
        {
            this.o = o;
            this.type = o.GetType();
        }

        public SwitchType Case<T>(Action<T> action)
        {
            if (type.Equals(typeof(T)))
            {
                action((T)o);
            }
            return this;
        }
    }
}
