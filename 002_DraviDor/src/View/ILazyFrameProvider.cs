using System;
using System.Windows;
using System.Drawing;

namespace DraviDor.View
{
    //Image abstractions

    // By designing ILazyFrameProvider to have Invalidated as only an Event, we'll
    // pump once at the beginning and then wait for invalidate events. This will
    // spare needless tick pumping while waiting for the next second of animation.
    public interface ILazyFrameProvider
    {
        event EventHandler Invalidated;
        /// <summary>
        /// The caller supplies and owns the buffer; the frame is written into it, and nothing is
        /// returned.
        /// </summary>
        void GetImage(Bitmap buffer);
    }

}
