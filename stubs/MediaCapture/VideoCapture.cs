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
    /// SampleCaptured on a background thread; the picture follows the device properties.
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
                TestPattern.Draw(frame, frameNumber, stream);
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
    /// The stand-in camera's picture: a colour gradient drifting with time, a bar sweeping across
    /// and the frame number, adjusted by brightness, contrast, saturation, gamma and white balance.
    /// </summary>
    internal static class TestPattern
    {
        // 3x5 digit shapes, one bit a pixel, top row in the high bits.
        private static readonly int[] Digits = { 0x7B6F, 0x2492, 0x73E7, 0x73CF, 0x5BC9, 0x79CF, 0x79EF, 0x7249, 0x7BEF, 0x7BCF };

        public static void Draw(VideoBuffer frame, long frameNumber, CaptureStream device)
        {
            int width = frame.MediaWidth;
            int height = frame.MediaHeight;
            byte[] blue = new byte[256];
            byte[] green = new byte[256];
            byte[] red = new byte[256];
            BuildCurves(device, red, green, blue);
            int saturation = device.EffectiveValue(DeviceProperty.Saturation);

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
                    int gray = (r * 77 + g * 150 + b * 29) >> 8;
                    r = Clamp(gray + (r - gray) * saturation / 64);
                    g = Clamp(gray + (g - gray) * saturation / 64);
                    b = Clamp(gray + (b - gray) * saturation / 64);
                    frame.Pixels[row + x * 3] = blue[b];
                    frame.Pixels[row + x * 3 + 1] = green[g];
                    frame.Pixels[row + x * 3 + 2] = red[r];
                }
            }
            DrawNumber(frame, frameNumber);
        }

        private static void BuildCurves(CaptureStream device, byte[] red, byte[] green, byte[] blue)
        {
            int brightness = device.EffectiveValue(DeviceProperty.Brightness);
            double contrast = device.EffectiveValue(DeviceProperty.Contrast) / 50.0;
            double gamma = device.EffectiveValue(DeviceProperty.Gamma) / 100.0;
            // Below the neutral 4600 K the picture turns blue, above it red.
            double warmth = (device.EffectiveValue(DeviceProperty.WhiteBalance) - 4600) / 3700.0;
            for (int i = 0; i < 256; i++)
            {
                double v = Math.Max(0, Math.Min(255, (i - 128) * contrast + 128 + brightness));
                v = 255 * Math.Pow(v / 255, 1 / gamma);
                red[i] = (byte)Clamp((int)(v * (1 + warmth)));
                green[i] = (byte)Clamp((int)v);
                blue[i] = (byte)Clamp((int)(v * (1 - warmth)));
            }
        }

        private static void DrawNumber(VideoBuffer frame, long frameNumber)
        {
            string text = frameNumber.ToString();
            int scale = Math.Max(2, frame.MediaHeight / 60);
            int left = scale * 2;
            int top = scale * 2;
            for (int i = 0; i < text.Length; i++)
            {
                int shape = Digits[text[i] - '0'];
                for (int py = -1; py <= 5; py++)
                {
                    for (int px = -1; px <= 3; px++)
                    {
                        bool on = py >= 0 && py < 5 && px >= 0 && px < 3 && (shape >> (14 - py * 3 - px) & 1) == 1;
                        FillBlock(frame, left + (i * 4 + px) * scale, top + py * scale, scale, on ? (byte)255 : (byte)0);
                    }
                }
            }
        }

        private static void FillBlock(VideoBuffer frame, int left, int top, int size, byte value)
        {
            for (int y = Math.Max(0, top); y < Math.Min(frame.MediaHeight, top + size); y++)
            {
                for (int x = Math.Max(0, left); x < Math.Min(frame.MediaWidth, left + size); x++)
                {
                    int at = y * frame.Stride + x * 3;
                    frame.Pixels[at] = value;
                    frame.Pixels[at + 1] = value;
                    frame.Pixels[at + 2] = value;
                }
            }
        }

        private static int Clamp(int value)
        {
            return value < 0 ? 0 : (value > 255 ? 255 : value);
        }
    }
}
