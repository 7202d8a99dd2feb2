// Stand-in for the WindowsMediaLib interop library: COM declarations of the Windows Media Format runtime's (wmvcore) profile, codec and media property interfaces that DraviDor calls.
using System;
using System.Runtime.InteropServices;
using System.Text;
using WindowsMediaLib.Defs;

namespace WindowsMediaLib
{
    /// <summary>
    /// Creates and loads profiles. The runtime's profile manager also answers IWMCodecInfo3.
    /// </summary>
    [ComImport, Guid("d16679f2-6ca0-472d-8d31-2f5d55aee155"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMProfileManager
    {
        void CreateEmptyProfile(WMVersion version, out IWMProfile profile);
        void LoadProfileByID([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidProfile, out IWMProfile profile);
        void LoadProfileByData([In, MarshalAs(UnmanagedType.LPWStr)] string profileData, out IWMProfile profile);
        void SaveProfile(IWMProfile profile, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder profileData, ref int length);
        void GetSystemProfileCount(out int count);
        void LoadSystemProfile(int profileIndex, out IWMProfile profile);
    }

    /// <summary>
    /// A profile: the streams a written file will hold.
    /// </summary>
    [ComImport, Guid("96406bdb-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMProfile
    {
        void GetVersion(out WMVersion version);
        void GetName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref int length);
        void SetName([In, MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder description, ref int length);
        void SetDescription([In, MarshalAs(UnmanagedType.LPWStr)] string description);
        void GetStreamCount(out int count);
        void GetStream(int streamIndex, out IWMStreamConfig config);
        void GetStreamByNumber(short streamNumber, out IWMStreamConfig config);
        void RemoveStream(IWMStreamConfig config);
        void RemoveStreamByNumber(short streamNumber);
        void AddStream(IWMStreamConfig config);
        void ReconfigStream(IWMStreamConfig config);
        void CreateNewStream([In, MarshalAs(UnmanagedType.LPStruct)] Guid streamType, out IWMStreamConfig config);
        void GetMutualExclusionCount(out int count);
        void GetMutualExclusion(int index, [MarshalAs(UnmanagedType.IUnknown)] out object mutualExclusion);
        void RemoveMutualExclusion([In, MarshalAs(UnmanagedType.IUnknown)] object mutualExclusion);
        void AddMutualExclusion([In, MarshalAs(UnmanagedType.IUnknown)] object mutualExclusion);
        void CreateNewMutualExclusion([MarshalAs(UnmanagedType.IUnknown)] out object mutualExclusion);
    }

    /// <summary>
    /// Codec enumeration. The slots of IWMCodecInfo and IWMCodecInfo2 come first, in their order.
    /// </summary>
    [ComImport, Guid("7e51f487-4d93-4f98-8ab4-27d0565adc51"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMCodecInfo3
    {
        // IWMCodecInfo
        void GetCodecInfoCount([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, out int count);
        void GetCodecFormatCount([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, out int count);
        void GetCodecFormat([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, int formatIndex, out IWMStreamConfig config);

        // IWMCodecInfo2
        void GetCodecName([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref int length);
        void GetCodecFormatDesc([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, int formatIndex, out IWMStreamConfig config, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder description, ref int length);

        // IWMCodecInfo3
        void GetCodecFormatProp([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, int formatIndex, [In, MarshalAs(UnmanagedType.LPWStr)] string name, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref int size);
        void GetCodecProp([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, [In, MarshalAs(UnmanagedType.LPWStr)] string name, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref int size);
        void SetCodecEnumerationSetting([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, [In, MarshalAs(UnmanagedType.LPWStr)] string name, AttrDataType type, [In, MarshalAs(UnmanagedType.LPArray)] byte[] value, int size);
        void GetCodecEnumerationSetting([In, MarshalAs(UnmanagedType.LPStruct)] Guid guidType, int codecIndex, [In, MarshalAs(UnmanagedType.LPWStr)] string name, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref int size);
    }

    /// <summary>
    /// One stream of a profile, as offered by a codec format.
    /// </summary>
    [ComImport, Guid("96406bdc-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMStreamConfig
    {
        void GetStreamType(out Guid streamType);
        void GetStreamNumber(out short streamNumber);
        void SetStreamNumber(short streamNumber);
        void GetStreamName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref short length);
        void SetStreamName([In, MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetConnectionName([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref short length);
        void SetConnectionName([In, MarshalAs(UnmanagedType.LPWStr)] string name);
        void GetBitrate(out int bitrate);
        void SetBitrate(int bitrate);
        void GetBufferWindow(out int bufferWindow);
        void SetBufferWindow(int bufferWindow);
    }

    /// <summary>
    /// Codec properties of a stream configuration.
    /// </summary>
    [ComImport, Guid("72995a79-5090-42a4-9c8c-d9d0b6d34be5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMPropertyVault
    {
        void GetPropertyCount(out int count);
        void GetPropertyByName([In, MarshalAs(UnmanagedType.LPWStr)] string name, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref int size);
        void SetProperty([In, MarshalAs(UnmanagedType.LPWStr)] string name, AttrDataType type, [In, MarshalAs(UnmanagedType.LPArray)] byte[] value, int size);
        void GetPropertyByIndex(int index, [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder name, ref int length, out AttrDataType type, [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] value, ref int size);
        void CopyPropertiesFrom(IWMPropertyVault vault);
        void Clear();
    }

    /// <summary>
    /// The media type of a stream, input or output. GetMediaType's first slot parameter is the
    /// caller's buffer, which holds the WM_MEDIA_TYPE followed by its format block; the
    /// WMUtils.GetMediaType extension fills an AMMediaType from it.
    /// </summary>
    [ComImport, Guid("96406bce-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMMediaProps
    {
        void GetType(out Guid guidType);
        void GetMediaType(IntPtr mediaType, ref int size);
        void SetMediaType([In] AMMediaType mediaType);
    }

    /// <summary>
    /// Video settings of a stream configuration; the IWMMediaProps slots come first.
    /// </summary>
    [ComImport, Guid("96406bcf-2b2b-11d3-b36b-00c04f6108ff"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWMVideoMediaProps : IWMMediaProps
    {
        // IWMMediaProps
        new void GetType(out Guid guidType);
        new void GetMediaType(IntPtr mediaType, ref int size);
        new void SetMediaType([In] AMMediaType mediaType);

        // IWMVideoMediaProps
        void GetMaxKeyFrameSpacing(out long time);
        void SetMaxKeyFrameSpacing(long time);
        void GetQuality(out int quality);
        void SetQuality(int quality);
    }
}
