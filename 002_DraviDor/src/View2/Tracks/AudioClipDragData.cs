namespace DraviDor.View2.Tracks
{
    using System;

    /// <summary>
    /// Data allowing a dragged AudioClip to be dropped onto an AudioTrack.
    /// </summary>
    public class AudioClipDragData
    {
        /// <summary>
        /// Get id for dragged AudioClip.
        /// </summary>
        public int audioClipId { get; private set; }

        /// <summary>
        /// Get length of dragged clip.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Get X offset of mouse at point of original drag selection.
        /// </summary>
        public double DragMouseXOffset { get; private set; }

		/// <summary>
		/// Constructor.
		/// </summary>
        public AudioClipDragData(int audioClipId, TimeSpan duration, double dragMouseXOffset)
        {
            // The parameter shares the property's exact name, so this. is required; without it the
            // parameter would be assigned to itself.
            this.audioClipId = audioClipId;
            Duration = duration;
            DragMouseXOffset = dragMouseXOffset;
        }
    }
}
