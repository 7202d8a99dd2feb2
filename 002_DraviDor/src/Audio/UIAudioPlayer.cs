using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Resources;
using System.IO;
using System.Windows;


namespace DraviDor.Audio {
    /// <summary>
    /// Plays short UI sounds from application resources, keeping one player per source together
    /// with its last play time.
    /// </summary>
    public class UIAudioPlayer {
        private Dictionary<string, Tuple<SoundPlayer, DateTime>> cache = new Dictionary<string, Tuple<SoundPlayer, DateTime>>();
        
        public void Play(string source, TimeSpan minInterval) {
            try {
                Tuple<SoundPlayer, DateTime> cachedSound;
                if (cache.TryGetValue(source, out cachedSound)) {
                    // Throttles repeats: with a 100ms minimum, a second call after 50ms is
                    // silently dropped.
                    if (DateTime.UtcNow - cachedSound.Item2 > minInterval) {
                        // Play the sound and update the last time it was played
                        cachedSound.Item1.Play();
                        cache[source] = Tuple.Create(cachedSound.Item1, DateTime.UtcNow);
                    }
                } else {
                    // Load the sound from the resource stream
                    var sound = new SoundPlayer(Application.GetResourceStream(new Uri(source, UriKind.Relative)).Stream);

                    // The first play of a source is never throttled.
                    sound.Play();
                    cache.Add(source, Tuple.Create(sound, DateTime.UtcNow));
                }
            } catch {
                // SoundPlayer can fail to play sound because the audio device is locked
            }
        }
    }
}
