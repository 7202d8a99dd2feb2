// Stand-in for the AudioLib audio library: reading WAV and MP3 files on NAudio (duration, readability, decoding; only the members DraviDor calls).
using System;
using System.IO;
using DraviDor.Utility;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace AudioLib
{
    public enum AudioType
    {
        Wav,
        Mp3
    }

    /// <summary>
    /// Answers whether an audio file can be decoded and how long it plays.
    /// </summary>
    public static class AudioFileInspector
    {
        public static bool IsFileReadable(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return IsFileReadable(stream, path);
            }
        }

        /// <summary>
        /// Decodes the first block of the stream as the type its path names (.wav, otherwise MP3).
        /// The stream stays open and is put back where it was.
        /// </summary>
        public static bool IsFileReadable(Stream stream, string path)
        {
            long start = stream.Position;
            try
            {
                using (var reader = StreamParsing.OpenReader(stream, TypeOfPath(path)))
                {
                    var block = new byte[Math.Max(reader.BlockAlign, reader.WaveFormat.AverageBytesPerSecond / 10)];
                    reader.Read(block, 0, block.Length - block.Length % reader.BlockAlign);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                stream.Position = start;
            }
        }

        /// <summary>
        /// WAV length from its header; MP3 length by adding up its frames, which needs no decoder.
        /// </summary>
        public static Option<TimeSpan> ReadDuration(Stream stream, AudioType type)
        {
            try
            {
                if (type == AudioType.Wav)
                {
                    using (var reader = new WaveFileReader(stream))
                    {
                        return new Some<TimeSpan>(reader.TotalTime);
                    }
                }
                Id3v2Tag.ReadTag(stream);
                double seconds = 0;
                int frames = 0;
                Mp3Frame frame;
                while ((frame = Mp3Frame.LoadFromStream(stream, false)) != null)
                {
                    seconds += (double)frame.SampleCount / frame.SampleRate;
                    frames++;
                }
                return frames > 0 ? (Option<TimeSpan>)new Some<TimeSpan>(TimeSpan.FromSeconds(seconds)) : new None<TimeSpan>();
            }
            catch (Exception)
            {
                return new None<TimeSpan>();
            }
        }

        private static AudioType TypeOfPath(string path)
        {
            return string.Equals(Path.GetExtension(path), ".wav", StringComparison.OrdinalIgnoreCase) ? AudioType.Wav : AudioType.Mp3;
        }
    }

    /// <summary>
    /// Opens encoded audio as a seekable 16-bit PCM WaveStream of one or two channels, so reads
    /// and seeks in whole multiples of four bytes always fall on sample frames.
    /// </summary>
    public static class StreamParsing
    {
        public static Option<WaveStream> GetStream(Stream stream, AudioType type, bool leaveOpen)
        {
            try
            {
                var reader = OpenReader(stream, type);
                var format = reader.WaveFormat;
                if (format.Encoding != WaveFormatEncoding.Pcm || format.BitsPerSample != 16 || format.Channels > 2)
                {
                    reader = new ConvertingStream(reader, format.SampleRate);
                }
                return new Some<WaveStream>(leaveOpen ? reader : new OwningWaveStream(reader, stream));
            }
            catch (Exception)
            {
                return new None<WaveStream>();
            }
        }

        /// <summary>
        /// The readers do not close the stream they read. WAV encodings other than PCM and float
        /// are converted to PCM.
        /// </summary>
        internal static WaveStream OpenReader(Stream stream, AudioType type)
        {
            if (type == AudioType.Mp3)
            {
                return new Mp3FileReader(stream);
            }
            var reader = new WaveFileReader(stream);
            var encoding = reader.WaveFormat.Encoding;
            if (encoding == WaveFormatEncoding.Pcm || encoding == WaveFormatEncoding.IeeeFloat || encoding == WaveFormatEncoding.Extensible)
            {
                return reader;
            }
            try
            {
                return WaveFormatConversionStream.CreatePcmStream(reader);
            }
            catch
            {
                reader.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A decoded stream that also closes the encoded stream under it.
        /// </summary>
        private class OwningWaveStream : WaveStream
        {
            private readonly WaveStream decoded;
            private readonly Stream source;

            public OwningWaveStream(WaveStream decoded, Stream source)
            {
                this.decoded = decoded;
                this.source = source;
            }

            public override WaveFormat WaveFormat
            {
                get { return decoded.WaveFormat; }
            }

            public override long Length
            {
                get { return decoded.Length; }
            }

            public override long Position
            {
                get { return decoded.Position; }
                set { decoded.Position = value; }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return decoded.Read(buffer, offset, count);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    decoded.Dispose();
                    source.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// A decoded stream as stereo 16-bit PCM at the given rate, converted with
    /// NAudio's managed sample providers (resampler included). Seeking moves the source to the same
    /// time and starts the chain afresh.
    /// </summary>
    internal class ConvertingStream : WaveStream
    {
        private readonly WaveStream source;
        private readonly WaveFormat format;
        private ISampleProvider samples;
        private float[] floats = new float[0];
        private long position;

        public ConvertingStream(WaveStream source, int sampleRate)
        {
            this.source = source;
            format = new WaveFormat(sampleRate, 16, 2);
            Connect();
        }

        private void Connect()
        {
            ISampleProvider chain = source.ToSampleProvider();
            if (chain.WaveFormat.Channels == 1)
            {
                chain = new MonoToStereoSampleProvider(chain);
            }
            else if (chain.WaveFormat.Channels > 2)
            {
                chain = new MultiplexingSampleProvider(new[] { chain }, 2);
            }
            if (chain.WaveFormat.SampleRate != format.SampleRate)
            {
                chain = new WdlResamplingSampleProvider(chain, format.SampleRate);
            }
            samples = chain;
        }

        public override WaveFormat WaveFormat
        {
            get { return format; }
        }

        public override long Length
        {
            get
            {
                long length = (long)(source.TotalTime.TotalSeconds * format.AverageBytesPerSecond);
                return length - length % format.BlockAlign;
            }
        }

        public override long Position
        {
            get { return position; }
            set
            {
                position = value - value % format.BlockAlign;
                long sourcePosition = (long)((double)position / format.AverageBytesPerSecond * source.WaveFormat.AverageBytesPerSecond);
                source.Position = Math.Min(source.Length, sourcePosition - sourcePosition % source.BlockAlign);
                Connect();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int wanted = count / format.BlockAlign * 2;
            if (floats.Length < wanted)
            {
                floats = new float[wanted];
            }
            int read = samples.Read(floats, 0, wanted);
            for (int i = 0; i < read; i++)
            {
                short sample = (short)(Math.Max(-1f, Math.Min(1f, floats[i])) * short.MaxValue);
                buffer[offset + i * 2] = (byte)sample;
                buffer[offset + i * 2 + 1] = (byte)(sample >> 8);
            }
            position += read * 2;
            return read * 2;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                source.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
