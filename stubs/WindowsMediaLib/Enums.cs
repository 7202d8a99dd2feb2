// Stand-in for the WindowsMediaLib interop library: enumerations of the Windows Media Format runtime (wmvcore) that DraviDor uses.
using System;

namespace WindowsMediaLib
{
    /// <summary>
    /// WMT_ATTR_DATATYPE: the type of a property or attribute value.
    /// </summary>
    public enum AttrDataType
    {
        DWORD = 0,
        BOOL = 3,
        QWORD = 4
    }

    /// <summary>
    /// WMT_VERSION: the format version of a new profile.
    /// </summary>
    public enum WMVersion
    {
        V9_0 = 0x00090000
    }

    /// <summary>
    /// WM_SF_* flags of a written sample.
    /// </summary>
    [Flags]
    public enum SampleFlag
    {
        None = 0,
        CleanPoint = 0x1
    }

    /// <summary>
    /// WMT_STREAM_SELECTION: whether the synchronous reader delivers a stream's samples.
    /// </summary>
    public enum StreamSelection
    {
        Off = 0,
        On = 2
    }
}
