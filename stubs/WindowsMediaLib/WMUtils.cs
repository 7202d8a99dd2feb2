// Stand-in for the WindowsMediaLib interop library: the Windows Media Format runtime's (wmvcore.dll) entry points and the media type helpers that DraviDor calls.
using System;
using System.Runtime.InteropServices;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    /// <summary>
    /// Entry points of wmvcore.dll; a failed HRESULT is thrown as an exception. Where the
    /// runtime is absent, the first call throws DllNotFoundException.
    /// </summary>
    public static class WMUtils
    {
        [DllImport("wmvcore.dll", ExactSpelling = true, PreserveSig = false)]
        public static extern void WMCreateProfileManager(out IWMProfileManager profileManager);

        [DllImport("wmvcore.dll", ExactSpelling = true, PreserveSig = false)]
        public static extern void WMCreateWriter(IntPtr certificate, out IWMWriter writer);

        [DllImport("wmvcore.dll", ExactSpelling = true, PreserveSig = false)]
        public static extern void WMCreateSyncReader(IntPtr certificate, int rights, out IWMSyncReader reader);

        /// <summary>
        /// Frees the format block that GetMediaType gave the media type; a format pointer the
        /// caller cleared (to a pinned block of its own) is left alone.
        /// </summary>
        public static void FreeWMMediaType(AMMediaType mediaType)
        {
            if (mediaType == null)
            {
                return;
            }

            if (mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
            }
            mediaType.formatSize = 0;
        }

        /// <summary>
        /// IWMMediaProps::GetMediaType. With a null media type only the buffer size the runtime
        /// needs is returned in size. Otherwise a buffer of that size is filled, its WM_MEDIA_TYPE
        /// is copied into mediaType and its format block into memory of its own, which
        /// FreeWMMediaType frees.
        /// </summary>
        public static void GetMediaType(this IWMMediaProps props, AMMediaType mediaType, ref int size)
        {
            if (mediaType == null)
            {
                props.GetMediaType(IntPtr.Zero, ref size);
                return;
            }

            int bufferSize = Math.Max(size, Marshal.SizeOf(typeof(AMMediaType)));
            IntPtr buffer = Marshal.AllocCoTaskMem(bufferSize);
            try
            {
                size = bufferSize;
                props.GetMediaType(buffer, ref size);

                Marshal.PtrToStructure(buffer, mediaType);

                IntPtr format = mediaType.formatPtr;
                mediaType.formatPtr = IntPtr.Zero;
                if (format != IntPtr.Zero && mediaType.formatSize > 0)
                {
                    byte[] block = new byte[mediaType.formatSize];
                    Marshal.Copy(format, block, 0, block.Length);
                    mediaType.formatPtr = Marshal.AllocCoTaskMem(block.Length);
                    Marshal.Copy(block, 0, mediaType.formatPtr, block.Length);
                }
                else
                {
                    mediaType.formatSize = 0;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
        }
    }
}
