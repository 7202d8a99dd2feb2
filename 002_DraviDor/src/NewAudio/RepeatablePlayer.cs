using System;
using System.Reactive.Subjects;
using AudioLib;
using DraviDor.Model;
using NAudio.Wave;

namespace DraviDor.NewAudio {
    /// <summary>
    /// Previews one audio file of the project library. Play starts it from the beginning, as
    /// often as asked; Stop ends it. IsPlaying reports both, and the file playing to its end.
    /// </summary>
    public class RepeatablePlayer {
        private readonly AudioProjectResource source;
        private readonly Subject<bool> isPlaying = new Subject<bool>();
        private WaveOutEvent output;
        private WaveStream stream;

        public RepeatablePlayer(AudioProjectResource source) {
            this.source = source;
        }

        public IObservable<bool> IsPlaying {
            get { return isPlaying; }
        }

        public void Play() {
            Stop();
            var file = source.OpenStream();
            var decoded = StreamParsing.GetStream(file, source.GetAudioType(), false);
            if (decoded.IsNone) {
                file.Dispose();
                return;
            }
            stream = decoded.Value;
            output = new WaveOutEvent();
            var started = output;
            // Stop below raises this too, after the output was let go, so only the end of the
            // file gets here with the output still current.
            output.PlaybackStopped += (s, e) => {
                if (output == started) {
                    Stop();
                }
            };
            output.Init(stream);
            output.Play();
            isPlaying.OnNext(true);
        }

        public void Stop() {
            if (output == null) {
                return;
            }
            var stopping = output;
            output = null;
            stopping.Stop();
            stopping.Dispose();
            stream.Dispose();
            stream = null;
            isPlaying.OnNext(false);
        }
    }
}
