/*
 * Callback signatures for filling an audio media buffer or a video bitmap, each returning a bool.
 */
namespace LanvoNor.NewExporting {
    using System.Drawing;
    using System.Drawing.Imaging;
    public delegate bool NewFillAudioBufferDelegate(NewMediaBuffer buffer);
    public delegate bool NewFillVideoBufferDelegate(System.Drawing.Bitmap buffer);
}
