namespace DraviDor.View2.Tracks
{
    using System;

    /// <summary>
    /// Data allowing an AudioSource to be dragged and dropped onto an AudioTrack.
    /// </summary>
    public class AudioLibraryDragData
    {
        /// <summary>
        /// Get index of selected AudioSource.
        /// </summary>
        public int AudioSourceIndex { get; private set; }

        /// <summary>
        /// Get duration of selected AudioSource.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public AudioLibraryDragData(int audioSourceIndex, TimeSpan duration)
        {
            // Values are stored without a range check, so any index or a zero or negative duration
            // reaches the drop target as given.
            AudioSourceIndex = audioSourceIndex;
            Duration = duration;
        }
    }
}
