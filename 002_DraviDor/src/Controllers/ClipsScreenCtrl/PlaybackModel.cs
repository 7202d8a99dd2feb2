/*
 * Tracks playback position by the wall clock; it does not use audio feedback. A session stores its
 * start offset, its UTC start time and a stop continuation. Only one session exists at a time:
 * `Play` stops the previous one first and so runs its continuation.
 */
namespace DraviDor.Controllers.ClipsScreenCtrl {
    using Model;
    using System;

    public class PlaybackModel {
        PlaybackSession currentSession;

        public bool IsPlaying {
            get {
                return currentSession != null;
            }
        }

        public TimeSpan? GetCurrentOffset() {
            if (!IsPlaying) {
                return null;
            }

            // Offset plus elapsed real time. For example, a start at 2 s followed by 1.5 s of wall
            // time gives 3.5 s.
            return
                currentSession.OffsetWhenStarted +
                (DateTime.UtcNow - currentSession.TimeWhenStarted);
        }

        public void Play(TimeSpan offsetWhenStarted, Action whenStopped) {
            // Required because `Stop` calls the continuation without a null check.
            if (whenStopped == null) {
                throw new ArgumentNullException("whenStopped");
            }

            if (currentSession != null) {
                Stop();
            }

            currentSession = new PlaybackSession(offsetWhenStarted, DateTime.UtcNow, whenStopped);
        }

        public void Stop() {
            var session = currentSession;
            // The session is cleared before the continuation runs, so a Stop or Play made from the
            // continuation neither runs it again nor has its new session wiped.
            currentSession = null;

            if (session != null) {
                session.Continuation();
            }
        }


        class PlaybackSession {
            public readonly TimeSpan OffsetWhenStarted;
            public readonly DateTime TimeWhenStarted;
            public readonly Action Continuation;

            public PlaybackSession(TimeSpan offsetWhenStarted, DateTime timeWhenStarted, Action continuation) {
                // Elapsed time is measured against `DateTime.UtcNow`, so a local start time would
                // shift every offset.
                if (timeWhenStarted.Kind != DateTimeKind.Utc) {
                    throw new ArgumentException("timeWhenStarted must be a UTC time");
                }

                OffsetWhenStarted = offsetWhenStarted;
                TimeWhenStarted = timeWhenStarted;
                Continuation = continuation;
            }
        }
    }
}
