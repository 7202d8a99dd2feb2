/*
 * Adapts a render callback to View.ILazyFrameProvider. GetImage fills the caller's buffer through
 * the callback, and Invalidate raises Invalidated so listeners fetch again; with a null callback
 * the buffer is left untouched.
 */
using System;
using System.Drawing;

namespace DraviDor.ViewModel
{
    public class ConcreteLazyImageProvider : View.ILazyFrameProvider
    {
        public event EventHandler Invalidated;
        private Action<Bitmap> render;

        public ConcreteLazyImageProvider(Action<Bitmap> render)
        {
            this.render = render;
        }

        public void Invalidate()
        {
            if (Invalidated != null) {
                Invalidated(this, null);
            }
        }

        public void GetImage(Bitmap buffer)
        {
            if (render != null) {
                render(buffer);
            }
        }
    }
}
