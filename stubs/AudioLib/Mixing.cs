// Stand-in for the AudioLib audio library: mixing project audio clips on NAudio for export and playback (only the members DraviDor calls).
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;

namespace AudioLib
{
    /// <summary>
    /// One clip on the output timeline. The mixer takes over Data.
    /// </summary>
    public class MixClip
    {
        public Stream Data { get; set; }
        public AudioType AudioType { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan SourceOffset { get; set; }
        public TimeSpan SourceLength { get; set; }
        public float Volume { get; set; }
    }

    public static class PlaybackMixing
    {
        internal const int MixRate = 44100;

        /// <summary>
        /// Mixes the clips into one 44.1 kHz stereo float stream: each clip trimmed to its source
        /// range, placed at its start time and scaled by its volume. Item2 releases every input.
        /// </summary>
        public static Tuple<WaveMixerStream32, IDisposable> ConstructMixer(IEnumerable<MixClip> clips)
        {
            var owned = new List<IDisposable>();
            var mixer = new WaveMixerStream32();
            mixer.AutoStop = true;
            try
            {
                foreach (var clip in clips)
                {
                    owned.Add(clip.Data);
                    WaveStream stream = StreamParsing.OpenReader(clip.Data, clip.AudioType);
                    owned.Add(stream);
                    if (!FitsMixer(stream.WaveFormat))
                    {
                        stream = new ConvertingStream(stream, MixRate);
                        owned.Add(stream);
                    }
                    var placed = new WaveOffsetStream(stream, clip.StartTime, clip.SourceOffset, clip.SourceLength);
                    owned.Add(placed);
                    var channel = new WaveChannel32(placed, clip.Volume, 0f);
                    owned.Add(channel);
                    mixer.AddInputStream(channel);
                }
            }
            catch
            {
                Release(owned);
                mixer.Dispose();
                throw;
            }
            return Tuple.Create(mixer, (IDisposable)new Releaser(() =>
            {
                mixer.Dispose();
                Release(owned);
            }));
        }

        /// <summary>
        /// WaveOffsetStream takes PCM only, and WaveChannel32 turns 16-bit mono or stereo into the
        /// mixer's stereo float but keeps the sample rate; anything else is converted first.
        /// </summary>
        private static bool FitsMixer(WaveFormat format)
        {
            return format.Encoding == WaveFormatEncoding.Pcm && format.BitsPerSample == 16 &&
                   format.SampleRate == MixRate && format.Channels <= 2;
        }

        private static void Release(List<IDisposable> owned)
        {
            for (int i = owned.Count - 1; i >= 0; i--)
            {
                if (owned[i] != null)
                {
                    owned[i].Dispose();
                }
            }
            owned.Clear();
        }
    }

    /// <summary>
    /// Plays mixed clips on the default output device until the end or until disposed.
    /// </summary>
    public static class MixPlayback
    {
        private static readonly List<IDisposable> playing = new List<IDisposable>();

        public static IDisposable Play(IEnumerable<MixClip> clips, TimeSpan startTime)
        {
            var mixer = PlaybackMixing.ConstructMixer(clips);
            WaveOutEvent output = null;
            IDisposable playback = null;
            try
            {
                var stream = mixer.Item1;
                long start = (long)(startTime.TotalSeconds * stream.WaveFormat.AverageBytesPerSecond);
                stream.Position = Math.Min(stream.Length, start - start % stream.BlockAlign);
                var samples16 = new Wave32To16Stream(stream);
                output = new WaveOutEvent();
                output.Init(samples16);
                var device = output;
                playback = new Releaser(() =>
                {
                    lock (playing)
                    {
                        playing.Remove(playback);
                    }
                    device.Stop();
                    device.Dispose();
                    samples16.Dispose();
                    mixer.Item2.Dispose();
                });
                lock (playing)
                {
                    playing.Add(playback);
                }
                output.Play();
                return playback;
            }
            catch
            {
                if (playback != null)
                {
                    playback.Dispose();
                }
                else
                {
                    if (output != null)
                    {
                        output.Dispose();
                    }
                    mixer.Item2.Dispose();
                }
                throw;
            }
        }

        /// <summary>
        /// Stops every playback still running.
        /// </summary>
        internal static void StopAll()
        {
            IDisposable[] all;
            lock (playing)
            {
                all = playing.ToArray();
            }
            foreach (var playback in all)
            {
                playback.Dispose();
            }
        }
    }

    /// <summary>
    /// Runs its action on the first Dispose only.
    /// </summary>
    internal class Releaser : IDisposable
    {
        private Action release;

        public Releaser(Action release)
        {
            this.release = release;
        }

        public void Dispose()
        {
            var action = System.Threading.Interlocked.Exchange(ref release, null);
            if (action != null)
            {
                action();
            }
        }
    }
}
