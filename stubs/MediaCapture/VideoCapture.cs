// Stand-in for the MediaCapture camera library: an open stand-in camera that delivers generated frames on its own thread (only the members DraviDor calls).
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace MediaCapture
{
    /// <summary>
    /// An open capture device. Frames are made at the format's frame rate and raised through
    /// SampleCaptured on a background thread. The device properties are stored and reported back
    /// but do not change the picture.
    /// </summary>
    public class VideoCapture : IDisposable
    {
        private readonly CaptureStream stream;
        private readonly StreamFormat format;
        private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);
        private readonly Thread thread;
        private bool isDisposed;

        public event Action<VideoBuffer> SampleCaptured;

        public VideoCapture(CaptureStream stream, StreamFormat? format)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }
            if (stream.IsDisposed)
            {
                throw new ObjectDisposedException(stream.FriendlyName);
            }
            if (stream.SupportedFormats.Length == 0)
            {
                throw new InvalidOperationException(stream.FriendlyName + " lists no formats.");
            }
            var chosen = format ?? stream.SupportedFormats[0];
            if (!stream.SupportedFormats.Any(x => x.Width == chosen.Width && x.Height == chosen.Height && x.Compression == chosen.Compression))
            {
                throw new ArgumentException(chosen.Width + "x" + chosen.Height + " is not a format of " + stream.FriendlyName + ".");
            }
            this.stream = stream;
            this.format = stream.SupportedFormats.First(x => x.Width == chosen.Width && x.Height == chosen.Height && x.Compression == chosen.Compression);
            stream.Logger.LogInfo("Opening " + stream.FriendlyName + " at " + this.format.Width + "x" + this.format.Height + ", " + this.format.FramesPerSecond + " fps");

            thread = new Thread(CaptureLoop);
            thread.IsBackground = true;
            thread.Name = "Stand-in camera";
            thread.Start();
        }

        public PropertyRange GetPropertyRange(DeviceProperty property)
        {
            return stream.GetRange(property);
        }

        public PropertyState GetPropertyState(DeviceProperty property)
        {
            return stream.GetState(property);
        }

        public void SetPropertyState(DeviceProperty property, PropertyState state)
        {
            stream.SetState(property, state);
        }

        /// <summary>
        /// The stand-in camera has no driver dialog; its properties are set through SetPropertyState.
        /// </summary>
        public void ShowPropertyPage(IntPtr owner)
        {
            stream.Logger.LogInfo(stream.FriendlyName + " has no driver property page");
        }

        private void CaptureLoop()
        {
            var frame = new VideoBuffer(format.Width, format.Height);
            var clock = Stopwatch.StartNew();
            double interval = 1000.0 / Math.Max(1, format.FramesPerSecond);
            long frameNumber = 0;
            do
            {
                TestPattern.Draw(frame, frameNumber);
                var handler = SampleCaptured;
                if (handler != null)
                {
                    try
                    {
                        handler(frame);
                    }
                    catch (Exception e)
                    {
                        stream.Logger.LogException(e);
                    }
                }
                frameNumber++;
            }
            while (!stopSignal.WaitOne(Math.Max(0, (int)(frameNumber * interval - clock.ElapsedMilliseconds))));
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }
            isDisposed = true;
            stopSignal.Set();
            if (Thread.CurrentThread != thread)
            {
                thread.Join();
                stopSignal.Close();
            }
            stream.Logger.LogInfo("Closed " + stream.FriendlyName);
        }
    }

    /// <summary>
    /// One captured frame: 24-bit BGR rows, top row first. Valid during the SampleCaptured call.
    /// </summary>
    public class VideoBuffer
    {
        internal readonly byte[] Pixels;
        internal readonly int Stride;

        public int MediaWidth { get; private set; }
        public int MediaHeight { get; private set; }
        public int XAspect { get; private set; }
        public int YAspect { get; private set; }

        internal VideoBuffer(int width, int height)
        {
            MediaWidth = width;
            MediaHeight = height;
            int divisor = GreatestCommonDivisor(width, height);
            XAspect = width / divisor;
            YAspect = height / divisor;
            Stride = (width * 3 + 3) & ~3;
            Pixels = new byte[Stride * height];
        }

        private static int GreatestCommonDivisor(int a, int b)
        {
            while (b != 0)
            {
                int t = a % b;
                a = b;
                b = t;
            }
            return Math.Max(1, a);
        }

        /// <summary>
        /// Copies the frame into a 24bpp bitmap of the frame's size.
        /// </summary>
        public void CopyTo(Bitmap target)
        {
            if (target.Width != MediaWidth || target.Height != MediaHeight || target.PixelFormat != PixelFormat.Format24bppRgb)
            {
                throw new ArgumentException("The target must be a " + MediaWidth + "x" + MediaHeight + " 24bpp bitmap.");
            }
            var data = target.LockBits(new Rectangle(0, 0, MediaWidth, MediaHeight), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                for (int y = 0; y < MediaHeight; y++)
                {
                    Marshal.Copy(Pixels, y * Stride, data.Scan0 + y * data.Stride, MediaWidth * 3);
                }
            }
            finally
            {
                target.UnlockBits(data);
            }
        }
    }

    /// <summary>
    /// The stand-in camera's picture: a colour gradient drifting with time and a bar sweeping across.
    /// </summary>
    internal static class TestPattern
    {
        public static void Draw(VideoBuffer frame, long frameNumber)
        {
            int width = frame.MediaWidth;
            int height = frame.MediaHeight;
            int barLeft = (int)(frameNumber * 4 % width);
            int barWidth = Math.Max(4, width / 16);
            int drift = (int)(frameNumber % 256);
            for (int y = 0; y < height; y++)
            {
                int row = y * frame.Stride;
                for (int x = 0; x < width; x++)
                {
                    int r = (x * 255 / width + drift) & 255;
                    int g = y * 255 / height;
                    int b = 255 - r;
                    if (x >= barLeft && x < barLeft + barWidth)
                    {
                        r = g = b = 235;
                    }
                    frame.Pixels[row + x * 3] = (byte)b;
                    frame.Pixels[row + x * 3 + 1] = (byte)g;
                    frame.Pixels[row + x * 3 + 2] = (byte)r;
                }
            }
        }
    }
}
