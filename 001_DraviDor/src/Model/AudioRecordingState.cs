namespace DraviDor.Model {
    using System;
    /// <summary>
    /// Indicates that the user issued a request to begin recording. Loosely, while the AudioRecordingState
    /// isn't null, the app is listening for hardware events (e.g., when a tone is played, recording should 
    /// actually start).
    /// </summary>
    public struct AudioRecordingState {
        /// <summary>
        /// Project resource where recorded audio should save.
        /// </summary>
        public RecordingAudioProjectResource Resource;
        /// <summary>
        /// The approximate time (+/- 150 ms) of the beginning of the recording.
        /// </summary>
        public TimeSpan StartTime;
        /// <summary>
        /// The track the waveform will be added to.
        /// </summary>
        public AudioTrack Track;
    }
}
