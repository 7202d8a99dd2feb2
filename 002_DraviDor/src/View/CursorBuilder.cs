using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32.SafeHandles;
using Drawing = System.Drawing;

namespace DraviDor.View
{
    /// <summary>
    /// Makes WPF cursors from GDI bitmaps.
    /// </summary>
    public static class CursorBuilder
    {
        /// <summary>
        /// The hotspot is the pixel of the bitmap that points, counted from its top-left corner.
        /// </summary>
        public static Cursor FromGdiBitmap(Drawing.Bitmap bitmap, int hotspotX, int hotspotY)
        {
            IntPtr icon = bitmap.GetHicon();
            try
            {
                IconInfo info;
                GetIconInfo(icon, out info);
                info.fIcon = false;
                info.xHotspot = hotspotX;
                info.yHotspot = hotspotY;
                var cursor = new CursorHandle(CreateIconIndirect(ref info));
                DeleteObject(info.hbmMask);
                DeleteObject(info.hbmColor);
                return CursorInteropHelper.Create(cursor);
            }
            finally
            {
                DestroyIcon(icon);
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        struct IconInfo
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        /// <summary>
        /// Destroys the cursor when WPF no longer uses it.
        /// </summary>
        class CursorHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            public CursorHandle(IntPtr handle)
                : base(true)
            {
                SetHandle(handle);
            }

            protected override bool ReleaseHandle()
            {
                return DestroyIcon(handle);
            }
        }

        [DllImport("user32.dll")]
        static extern bool GetIconInfo(IntPtr hIcon, out IconInfo piconinfo);

        [DllImport("user32.dll")]
        static extern IntPtr CreateIconIndirect(ref IconInfo icon);

        [DllImport("user32.dll")]
        static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);
    }
}
