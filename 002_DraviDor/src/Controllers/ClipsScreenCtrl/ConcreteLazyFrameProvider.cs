/*
 * Adapts a frame-drawing delegate to `ILazyFrameProvider`. `Invalidate` raises `Invalidated` so
 * the consumer asks again, and `GetImage` fills the caller's bitmap through the delegate.
 */
namespace DraviDor.Controllers.ClipsScreenCtrl {
using System;
using View;
    using System.Drawing;

    class ConcreteLazyFrameProvider : ILazyFrameProvider {
        public event EventHandler Invalidated;

        Action<Bitmap> getImageFunc;

        public ConcreteLazyFrameProvider(Action<Bitmap> getImageFunc) {
            this.getImageFunc = getImageFunc;
        }

        public void Invalidate() {
            if (Invalidated != null) {
                Invalidated(this, null);
            }
        }

        /// <summary>
        /// When there is no delegate, the buffer is left as it was.
        /// </summary>
        public void GetImage(Bitmap buffer) {
            if (getImageFunc != null) {
                getImageFunc(buffer);
            }
        }
    }
}
