// Stand-in for the MediaCapture camera library: the device list with one generated stand-in camera and its formats (only the members DraviDor calls).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MediaCapture
{
    /// <summary>
    /// Receives the library's log lines; the program forwards them to its own logger.
    /// </summary>
    public interface ILogger
    {
        void LogInfo(string message);
        void LogError(string message);
        void LogException(Exception exception);
    }

    /// <summary>
    /// Lists the video capture devices. Here there is exactly one, the generated stand-in camera.
    /// </summary>
    public class DeviceEnumerator
    {
        public ObservableCollection<CaptureStream> VideoDevices { get; private set; }

        public DeviceEnumerator(ILogger logger)
        {
            VideoDevices = new ObservableCollection<CaptureStream>();
            var camera = new CaptureStream("Stand-in Camera", StandInFormats(), logger);
            VideoDevices.Add(camera);
            foreach (var device in VideoDevices)
            {
                logger.LogInfo("Found video device " + device.FriendlyName + " with " + device.SupportedFormats.Length + " formats");
            }
        }

        private static StreamFormat[] StandInFormats()
        {
            return new[]
            {
                new StreamFormat(640, 480, 0, 30),
                new StreamFormat(320, 240, 0, 30),
                new StreamFormat(800, 600, 0, 20),
                new StreamFormat(1280, 720, 0, 15),
                new StreamFormat(1280, 720, StreamFormat.MotionJpeg, 30),
                new StreamFormat(1920, 1080, StreamFormat.MotionJpeg, 30),
            };
        }
    }

    /// <summary>
    /// One capture device. It keeps its property values between openings, as a camera driver does.
    /// </summary>
    public class CaptureStream : IDisposable
    {
        private readonly Dictionary<DeviceProperty, PropertyRange> ranges = new Dictionary<DeviceProperty, PropertyRange>();
        private readonly Dictionary<DeviceProperty, PropertyState> states = new Dictionary<DeviceProperty, PropertyState>();

        public string FriendlyName { get; private set; }
        public StreamFormat[] SupportedFormats { get; private set; }

        internal ILogger Logger { get; private set; }
        internal bool IsDisposed { get; private set; }
        internal object PropertyLock { get { return states; } }

        internal CaptureStream(string friendlyName, StreamFormat[] formats, ILogger logger)
        {
            FriendlyName = friendlyName;
            SupportedFormats = formats;
            Logger = logger;
            AddProperty(DeviceProperty.Brightness, new PropertyRange(-64, 64, 1, 0, false));
            AddProperty(DeviceProperty.Contrast, new PropertyRange(0, 100, 1, 50, false));
            AddProperty(DeviceProperty.Saturation, new PropertyRange(0, 128, 1, 64, false));
            AddProperty(DeviceProperty.Gamma, new PropertyRange(50, 300, 5, 100, false));
            AddProperty(DeviceProperty.WhiteBalance, new PropertyRange(2800, 6500, 10, 4600, true));
        }

        private void AddProperty(DeviceProperty property, PropertyRange range)
        {
            ranges[property] = range;
            states[property] = new PropertyState(range.Default, range.CanBeAuto);
        }

        internal PropertyRange GetRange(DeviceProperty property)
        {
            PropertyRange range;
            return ranges.TryGetValue(property, out range) ? range : new PropertyRange();
        }

        internal PropertyState GetState(DeviceProperty property)
        {
            lock (PropertyLock)
            {
                PropertyState state;
                return states.TryGetValue(property, out state) ? state : new PropertyState(0, false);
            }
        }

        internal void SetState(DeviceProperty property, PropertyState state)
        {
            var range = GetRange(property);
            if (!range.IsSupported)
            {
                throw new ArgumentException("The device does not support " + property + ".");
            }
            int value = Math.Max(range.Minimum, Math.Min(range.Maximum, state.Value));
            lock (PropertyLock)
            {
                states[property] = new PropertyState(value, state.IsAuto && range.CanBeAuto);
            }
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    /// <summary>
    /// One capture format. Compression 0 is uncompressed RGB, otherwise a FourCC.
    /// </summary>
    public struct StreamFormat
    {
        internal const int MotionJpeg = 0x47504A4D;

        public int Width { get; private set; }
        public int Height { get; private set; }
        public int Compression { get; private set; }
        internal int FramesPerSecond { get; private set; }

        internal StreamFormat(int width, int height, int compression, int framesPerSecond)
        {
            this = new StreamFormat();
            Width = width;
            Height = height;
            Compression = compression;
            FramesPerSecond = framesPerSecond;
        }
    }
}
