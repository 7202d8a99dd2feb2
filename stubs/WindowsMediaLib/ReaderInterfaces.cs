// Stand-in for the WindowsMediaLib interop library: COM declarations of the Windows Media Format runtime's (wmvcore) synchronous reader interfaces that VideoReader calls.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    /// <summary>
    /// Reads a file's samples on the calling thread. GetNextSample keeps its HRESULT, because the
    /// end of the range is reported as NS_E_NO_MORE_SAMPLES.
    /// </summary>
    [ComImport, Guid("9397f121-7705-4dc9-b049-98b698188414"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMSyncReader
    {
        void Open([In, MarshalAs(UnmanagedType.LPWStr)] string filename);
        void Close();
        void SetRange(long startTime, long duration);
        void SetRangeByFrame(short streamNum, long frameNumber, long framesToRead);
        [PreserveSig]
        int GetNextSample(short streamNum, out INSSBuffer sample, out long sampleTime, out long duration, out int flags, out int outputNum, out short sampleStreamNum);
        void SetStreamsSelected(short streamCount, [In, MarshalAs(UnmanagedType.LPArray)] short[] streamNumbers, [In, MarshalAs(UnmanagedType.LPArray)] StreamSelection[] selections);
        void GetStreamSelected(short streamNum, out StreamSelection selection);
        void SetReadStreamSamples(short streamNum, [MarshalAs(UnmanagedType.Bool)] bool compressed);
        void GetReadStreamSamples(short streamNum, [MarshalAs(UnmanagedType.Bool)] out bool compressed);
        void GetOutputSetting(int outputNum, [In, MarshalAs(UnmanagedType.LPWStr)] string name, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref short length);
        void SetOutputSetting(int outputNum, [In, MarshalAs(UnmanagedType.LPWStr)] string name, AttrDataType type, [In, MarshalAs(UnmanagedType.LPArray)] byte[] value, short length);
        void GetOutputCount(out int count);
        void GetOutputProps(int outputNum, out IWMOutputMediaProps props);
        void SetOutputProps(int outputNum, IWMOutputMediaProps props);
        void GetOutputFormatCount(int outputNum, out int count);
        void GetOutputFormat(int outputNum, int formatNum, out IWMOutputMediaProps props);
        void GetOutputNumberForStream(short streamNum, out int outputNum);
        void GetStreamNumberForOutput(int outputNum, out short streamNum);
        void GetMaxOutputSampleSize(int outputNum, out int max);
        void GetMaxStreamSampleSize(short streamNum, out int max);
        void OpenStream(IStream stream);
    }

    /// <summary>
    /// The media type of one reader output; the IWMMediaProps slots come first.
    /// </summary>
    [ComImport, Guid("96406bd7-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMOutputMediaProps : IWMMediaProps
    {
        // IWMMediaProps
        new void GetType(out Guid guidType);
        new void GetMediaType(IntPtr mediaType, ref int size);
        new void SetMediaType([In] AMMediaType mediaType);

        // IWMOutputMediaProps
        void GetStreamGroupName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref short length);
        void GetConnectionName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref short length);
    }

    /// <summary>
    /// A file's header attributes (such as "Duration"); answered by the reader object.
    /// </summary>
    [ComImport, Guid("96406bda-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMHeaderInfo
    {
        void GetAttributeCount(short streamNum, out short count);
        void GetAttributeByIndex(short index, ref short streamNum, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref short nameLength, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref short length);
        void GetAttributeByName(ref short streamNum, [In, MarshalAs(UnmanagedType.LPWStr)] string name, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref short length);
        void SetAttribute(short streamNum, [In, MarshalAs(UnmanagedType.LPWStr)] string name, AttrDataType type, [In, MarshalAs(UnmanagedType.LPArray)] byte[] value, short length);
        void GetMarkerCount(out short count);
        void GetMarker(short index, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder markerName, ref short markerNameLength, out long markerTime);
        void AddMarker([In, MarshalAs(UnmanagedType.LPWStr)] string markerName, long markerTime);
        void RemoveMarker(short index);
        void GetScriptCount(out short count);
        void GetScript(short index, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder type, ref short typeLength, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder command, ref short commandLength, out long scriptTime);
        void AddScript([In, MarshalAs(UnmanagedType.LPWStr)] string type, [In, MarshalAs(UnmanagedType.LPWStr)] string command, long scriptTime);
        void RemoveScript(short index);
    }
}
