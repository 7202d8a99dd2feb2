// Stand-in for the VideoReader library: a video file's duration and its frames, read through the Windows Media Format runtime's synchronous reader.
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using WindowsMediaLib;
using WindowsMediaLib.Defs;

namespace VideoReader
{
    /// <summary>
    /// Opens one video file and decodes its video stream to RGB frames. All calls into the
    /// runtime run on one multithreaded-apartment thread, so the reader can be asked from the UI
    /// thread and the render thread alike.
    /// </summary>
    public class VideoFileReader : IDisposable
    {
        private const int NS_E_NO_MORE_SAMPLES = unchecked((int)0xC00D0BCF);
        private const long TicksPerSecond = TimeSpan.TicksPerSecond;

        private IWMSyncReader reader;
        private bool opened;
        private short videoStream;
        private int width;
        private int height;
        private int bitCount;
        private bool bottomUp;

        public VideoFileReader(string path)
        {
            RuntimeThread.Invoke(() =>
            {
                Open(path);
                return true;
            });
        }

        /// <summary>
        /// Length of the file, from its header.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// A new bitmap of the frame shown at the given time; past the end, the last frame.
        /// </summary>
        public Bitmap GetSample(double offsetInSeconds)
        {
            return RuntimeThread.Invoke(() => ReadSample(offsetInSeconds));
        }

        public void Dispose()
        {
            RuntimeThread.Invoke(() =>
            {
                Close();
                return true;
            });
        }

        private void Open(string path)
        {
            WMUtils.WMCreateSyncReader(IntPtr.Zero, 0, out reader);
            try
            {
                reader.Open(path);
                opened = true;

                Duration = ReadDuration();

                int videoOutput = FindVideoOutput();
                if (videoOutput < 0)
                {
                    throw new InvalidDataException("No video stream in " + path);
                }
                ChooseRgbFormat(videoOutput);
                reader.GetStreamNumberForOutput(videoOutput, out videoStream);
                SelectOnly(videoStream);
            }
            catch
            {
                Close();
                throw;
            }
        }

        private void Close()
        {
            if (reader == null)
            {
                return;
            }

            try
            {
                if (opened)
                {
                    reader.Close();
                }
            }
            finally
            {
                opened = false;
                Marshal.ReleaseComObject(reader);
                reader = null;
            }
        }

        private TimeSpan ReadDuration()
        {
            var header = (IWMHeaderInfo)reader;
            short streamNum = 0;
            AttrDataType type;
            byte[] value = new byte[8];
            short length = (short)value.Length;
            header.GetAttributeByName(ref streamNum, "Duration", out type, value, ref length);
            if (type != AttrDataType.QWORD || length != 8)
            {
                return TimeSpan.Zero;
            }
            return TimeSpan.FromTicks(BitConverter.ToInt64(value, 0));
        }

        private int FindVideoOutput()
        {
            int count;
            reader.GetOutputCount(out count);
            for (int i = 0; i < count; i++)
            {
                IWMOutputMediaProps props;
                reader.GetOutputProps(i, out props);
                try
                {
                    Guid type;
                    props.GetType(out type);
                    if (type == MediaType.Video)
                    {
                        return i;
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(props);
                }
            }
            return -1;
        }

        /// <summary>
        /// Sets the video output to the first 32-bit RGB format the decoder offers, else the
        /// first 24-bit one, and keeps the frame size and row order of that format.
        /// </summary>
        private void ChooseRgbFormat(int output)
        {
            int count;
            reader.GetOutputFormatCount(output, out count);

            foreach (Guid wanted in new[] { MediaSubType.RGB32, MediaSubType.RGB24 })
            {
                for (int i = 0; i < count; i++)
                {
                    IWMOutputMediaProps props;
                    reader.GetOutputFormat(output, i, out props);
                    try
                    {
                        var mt = ReadMediaType(props);
                        try
                        {
                            if (mt.subType != wanted || mt.formatType != FormatType.VideoInfo || mt.formatPtr == IntPtr.Zero)
                            {
                                continue;
                            }

                            var info = new VideoInfoHeader();
                            Marshal.PtrToStructure(mt.formatPtr, info);
                            width = info.BmiHeader.Width;
                            height = Math.Abs(info.BmiHeader.Height);
                            bitCount = info.BmiHeader.BitCount;
                            bottomUp = info.BmiHeader.Height > 0;
                        }
                        finally
                        {
                            WMUtils.FreeWMMediaType(mt);
                        }

                        reader.SetOutputProps(output, props);
                        return;
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(props);
                    }
                }
            }

            throw new InvalidDataException("The video decoder offers no RGB output");
        }

        private static AMMediaType ReadMediaType(IWMMediaProps props)
        {
            int size = 0;
            props.GetMediaType(null, ref size);
            var mt = new AMMediaType();
            mt.formatSize = size;
            props.GetMediaType(mt, ref size);
            return mt;
        }

        private void SelectOnly(short stream)
        {
            int count;
            reader.GetOutputCount(out count);
            var streams = new short[count];
            var selections = new StreamSelection[count];
            for (int i = 0; i < count; i++)
            {
                reader.GetStreamNumberForOutput(i, out streams[i]);
                selections[i] = streams[i] == stream ? StreamSelection.On : StreamSelection.Off;
            }
            reader.SetStreamsSelected((short)count, streams, selections);
        }

        private Bitmap ReadSample(double offsetInSeconds)
        {
            if (reader == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            long target = (long)(Math.Max(0.0, offsetInSeconds) * TicksPerSecond);
            INSSBuffer frame = ReadFrameAt(target, target);
            if (frame == null)
            {
                // Nothing from the asked time on: the last second is read and its last frame kept.
                frame = ReadFrameAt(Math.Max(0L, Math.Min(target, Duration.Ticks) - TicksPerSecond), long.MaxValue);
            }

            if (frame == null)
            {
                // A stream without frames shows black.
                return new Bitmap(Math.Max(1, width), Math.Max(1, height), PixelFormat.Format32bppRgb);
            }

            try
            {
                return ToBitmap(frame);
            }
            finally
            {
                Marshal.ReleaseComObject(frame);
            }
        }

        /// <summary>
        /// Reads from start on and returns the frame on screen at target: the last one that
        /// starts at or before it, or the first one after it when none does. Null when the range
        /// holds no frame.
        /// </summary>
        private INSSBuffer ReadFrameAt(long start, long target)
        {
            reader.SetRange(start, 0);

            INSSBuffer current = null;
            while (true)
            {
                INSSBuffer sample;
                long time;
                long duration;
                int flags;
                int outputNum;
                short streamNum;
                int hr = reader.GetNextSample(videoStream, out sample, out time, out duration, out flags, out outputNum, out streamNum);
                if (hr == NS_E_NO_MORE_SAMPLES)
                {
                    return current;
                }
                if (hr < 0)
                {
                    if (current != null)
                    {
                        Marshal.ReleaseComObject(current);
                    }
                    Marshal.ThrowExceptionForHR(hr);
                }
                if (sample == null)
                {
                    continue;
                }

                if (time > target)
                {
                    if (current != null)
                    {
                        Marshal.ReleaseComObject(sample);
                        return current;
                    }
                    return sample;
                }

                if (current != null)
                {
                    Marshal.ReleaseComObject(current);
                }
                current = sample;
            }
        }

        private Bitmap ToBitmap(INSSBuffer sample)
        {
            IntPtr data;
            int length;
            sample.GetBufferAndLength(out data, out length);

            var format = bitCount == 32 ? PixelFormat.Format32bppRgb : PixelFormat.Format24bppRgb;
            int rowBytes = width * (bitCount / 8);
            int sourceStride = (rowBytes + 3) & ~3;

            var bitmap = new Bitmap(width, height, format);
            var locked = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            try
            {
                byte[] row = new byte[rowBytes];
                for (int y = 0; y < height; y++)
                {
                    int sourceRow = bottomUp ? height - 1 - y : y;
                    long offset = (long)sourceRow * sourceStride;
                    if (offset + rowBytes > length)
                    {
                        continue;
                    }
                    Marshal.Copy(new IntPtr(data.ToInt64() + offset), row, 0, rowBytes);
                    Marshal.Copy(row, 0, new IntPtr(locked.Scan0.ToInt64() + (long)y * locked.Stride), rowBytes);
                }
            }
            finally
            {
                bitmap.UnlockBits(locked);
            }
            return bitmap;
        }

        /// <summary>
        /// One background thread in the multithreaded apartment that runs every call into the
        /// runtime, so its objects are always used from the apartment they were made in.
        /// </summary>
        private static class RuntimeThread
        {
            private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
            private static readonly object startLock = new object();
            private static Thread thread;

            public static T Invoke<T>(Func<T> function)
            {
                if (Thread.CurrentThread == thread)
                {
                    return function();
                }

                Start();

                T result = default(T);
                ExceptionDispatchInfo error = null;
                using (var done = new ManualResetEventSlim(false))
                {
                    work.Add(() =>
                    {
                        try
                        {
                            result = function();
                        }
                        catch (Exception e)
                        {
                            error = ExceptionDispatchInfo.Capture(e);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }

                if (error != null)
                {
                    error.Throw();
                }
                return result;
            }

            private static void Start()
            {
                lock (startLock)
                {
                    if (thread != null)
                    {
                        return;
                    }

                    thread = new Thread(() =>
                    {
                        foreach (Action action in work.GetConsumingEnumerable())
                        {
                            action();
                        }
                    });
                    thread.Name = "Video reader";
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.MTA);
                    thread.Start();
                }
            }
        }
    }
}
