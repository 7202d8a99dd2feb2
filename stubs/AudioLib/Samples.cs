// Stand-in for the AudioLib audio library: peak summaries of PCM blocks and the in-memory pipe the recorder uses (only the members DraviDor calls).
using System;
using System.IO;

namespace AudioLib
{
    public static class SampleAggregator
    {
        public static long AlignUp(long value, long alignment)
        {
            return (value + alignment - 1) / alignment * alignment;
        }

        public static long AlignDown(long value, long alignment)
        {
            return value / alignment * alignment;
        }

        /// <summary>
        /// Largest absolute sample in a block as 0..1. The block holds samples of bytesPerSample
        /// bytes each; with sampleType short, each is read from its top two bytes (one byte: 8-bit
        /// unsigned), with float as a 32-bit float.
        /// </summary>
        public static double GetMaxSample(byte[] data, int bytesPerSample, Type sampleType)
        {
            if (bytesPerSample <= 0)
            {
                throw new ArgumentException("bytesPerSample must be positive.");
            }
            double max = 0;
            for (int i = 0; i + bytesPerSample <= data.Length; i += bytesPerSample)
            {
                double sample;
                if (sampleType == typeof(short))
                {
                    sample = bytesPerSample == 1
                        ? (data[i] - 128) / 128.0
                        : BitConverter.ToInt16(data, i + bytesPerSample - 2) / 32768.0;
                }
                else if (sampleType == typeof(float) && bytesPerSample >= 4)
                {
                    sample = BitConverter.ToSingle(data, i);
                }
                else
                {
                    throw new ArgumentException("Samples of " + sampleType.Name + " in " + bytesPerSample + " bytes are not read.");
                }
                max = Math.Max(max, Math.Abs(sample));
            }
            return Math.Min(1.0, max);
        }
    }

    /// <summary>
    /// A first-in first-out byte stream: Write appends, Read takes from the front, Length is the
    /// number of bytes waiting.
    /// </summary>
    public class PipeStream : Stream
    {
        private readonly object gate = new object();
        private byte[] buffer = new byte[4096];
        private int head;
        private int count;

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { lock (gate) { return count; } }
        }

        public override long Position
        {
            get { throw new NotSupportedException("A pipe has no position."); }
            set { throw new NotSupportedException("A pipe has no position."); }
        }

        public override void Write(byte[] data, int offset, int length)
        {
            lock (gate)
            {
                if (head + count + length > buffer.Length)
                {
                    // Move the waiting bytes to the front, into a larger array when they would not fit.
                    var target = count + length > buffer.Length ? new byte[Math.Max(buffer.Length * 2, count + length)] : buffer;
                    Array.Copy(buffer, head, target, 0, count);
                    buffer = target;
                    head = 0;
                }
                Array.Copy(data, offset, buffer, head + count, length);
                count += length;
            }
        }

        public override int Read(byte[] data, int offset, int length)
        {
            lock (gate)
            {
                int taken = Math.Min(length, count);
                Array.Copy(buffer, head, data, offset, taken);
                head += taken;
                count -= taken;
                if (count == 0)
                {
                    head = 0;
                }
                return taken;
            }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("A pipe cannot seek.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("A pipe has no settable length.");
        }
    }
}
