// Stand-in for the Drawing2D renderer library's Direct3D backend: no device is available here, so it reports itself unsupported.
using System;

namespace Drawing2D.Direct3DRenderer
{
    /// <summary>
    /// The hardware backend is absent: IsSupported is false and creating one throws, so callers
    /// fall back to the GDI backend.
    /// </summary>
    public class Direct3DFactory : IRenderFactory
    {
        public static bool IsSupported
        {
            get { return false; }
        }

        public Direct3DFactory(IntPtr hwnd, long rtPoolCapacity, long bitmapPoolCapacity)
        {
            throw new NotSupportedException("No Direct3D device is available.");
        }

        public IRenderTarget AllocRenderTarget(int width, int height)
        {
            throw new NotSupportedException("No Direct3D device is available.");
        }

        public IBitmap AllocBitmap(int width, int height)
        {
            throw new NotSupportedException("No Direct3D device is available.");
        }

        public void Free(IRenderTarget target)
        {
        }

        public void Free(IBitmap bitmap)
        {
        }

        public bool CanRender()
        {
            return false;
        }
    }
}
