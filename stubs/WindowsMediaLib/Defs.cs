// Stand-in for the WindowsMediaLib interop library: media type structures and GUIDs (WM_MEDIA_TYPE, WAVEFORMATEX, VIDEOINFOHEADER, BITMAPINFOHEADER) that DraviDor passes to the Windows Media Format runtime.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace WindowsMediaLib.Defs
{
    /// <summary>
    /// WM_MEDIA_TYPE (laid out as AM_MEDIA_TYPE). formatPtr points at a format block of
    /// formatSize bytes, such as a WaveFormatEx or a VideoInfoHeader.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)]
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    /// <summary>
    /// WAVEFORMATEX: 18 bytes, packed on 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public class WaveFormatEx
    {
        public short wFormatTag;
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;
        public short cbSize;
    }

    /// <summary>
    /// RECT: left, top, right and bottom edges.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public static implicit operator DsRect(Rectangle rectangle)
        {
            DsRect result;
            result.left = rectangle.Left;
            result.top = rectangle.Top;
            result.right = rectangle.Right;
            result.bottom = rectangle.Bottom;
            return result;
        }
    }

    /// <summary>
    /// BITMAPINFOHEADER: 40 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    /// <summary>
    /// VIDEOINFOHEADER: 88 bytes, blittable, so a pinned instance can be a format block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    /// <summary>
    /// Major types (WMMEDIATYPE_*).
    /// </summary>
    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");
    }

    /// <summary>
    /// Subtypes (WMMEDIASUBTYPE_*).
    /// </summary>
    public static class MediaSubType
    {
        public static readonly Guid PCM = new Guid("00000001-0000-0010-8000-00aa00389b71");
        public static readonly Guid RGB555 = new Guid("e436eb7c-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid RGB32 = new Guid("e436eb7e-524f-11ce-9f53-0020af0ba770");
        public static readonly Guid WVC1 = new Guid("31435657-0000-0010-8000-00aa00389b71");
    }

    /// <summary>
    /// Format block types (WMFORMAT_*).
    /// </summary>
    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
        public static readonly Guid WaveEx = new Guid("05589f81-c356-11ce-bf01-00aa0055595a");
    }
}
