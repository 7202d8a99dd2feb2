// Stand-in for the WindowsMediaLib interop library: COM declarations of the Windows Media Format runtime's (wmvcore) writer interfaces that DraviDor calls.
using System;
using System.Runtime.InteropServices;
using System.Text;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    /// <summary>
    /// Writes a file from uncompressed input samples, encoding them as its profile says.
    /// </summary>
    [ComImport, Guid("96406bd4-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMWriter
    {
        void SetProfileByID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidProfile);
        void SetProfile(IWMProfile profile);
        void SetOutputFilename([In, MarshalAs(UnmanagedType.LPWStr)] string filename);
        void GetInputCount(out int count);
        void GetInputProps(int inputNum, out IWMInputMediaProps props);
        void SetInputProps(int inputNum, IWMInputMediaProps props);
        void GetInputFormatCount(int inputNum, out int count);
        void GetInputFormat(int inputNum, int formatNum, out IWMInputMediaProps props);
        void BeginWriting();
        void EndWriting();
        void AllocateSample(int size, out INSSBuffer sample);
        void WriteSample(int inputNum, long sampleTime, SampleFlag flags, INSSBuffer sample);
        void Flush();
    }

    /// <summary>
    /// Further writer settings; answered by the same object as IWMWriter.
    /// </summary>
    [ComImport, Guid("96406be3-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMWriterAdvanced
    {
        void GetSinkCount(out int count);
        void GetSink(int sinkNum, [MarshalAs(UnmanagedType.IUnknown)] out object sink);
        void AddSink([In, MarshalAs(UnmanagedType.IUnknown)] object sink);
        void RemoveSink([In, MarshalAs(UnmanagedType.IUnknown)] object sink);
        void WriteStreamSample(short streamNum, long sampleTime, int sampleSendTime, long sampleDuration, SampleFlag flags, INSSBuffer sample);
        void SetLiveSource([MarshalAs(UnmanagedType.Bool)] bool isLiveSource);
        void IsRealTime([MarshalAs(UnmanagedType.Bool)] out bool realTime);
        void GetWriterTime(out long currentTime);
        void GetStatistics(short streamNum, IntPtr statistics);
        void SetSyncTolerance(int window);
        void GetSyncTolerance(out int window);
    }

    /// <summary>
    /// The media type of one writer input; the IWMMediaProps slots come first.
    /// </summary>
    [ComImport, Guid("96406bd5-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMInputMediaProps : IWMMediaProps
    {
        // IWMMediaProps
        new void GetType(out Guid guidType);
        new void GetMediaType(IntPtr mediaType, ref int size);
        new void SetMediaType([In] AMMediaType mediaType);

        // IWMInputMediaProps
        void GetConnectionName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref short length);
        void GetGroupName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref short length);
    }

    /// <summary>
    /// A sample buffer owned by the runtime.
    /// </summary>
    [ComImport, Guid("e1cd3524-03d7-11d2-9eed-006097d2d7cf"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INSSBuffer
    {
        void GetLength(out int length);
        void SetLength(int length);
        void GetMaxLength(out int length);
        void GetBuffer(out IntPtr buffer);
        void GetBufferAndLength(out IntPtr buffer, out int length);
    }
}
