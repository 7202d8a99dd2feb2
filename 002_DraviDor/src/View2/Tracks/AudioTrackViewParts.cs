namespace DraviDor.View2.Tracks
{
    using System;

    using System.Windows.Controls;

    /// <summary>
    /// Associated data for an AudioTrack.
    /// </summary>
    public class AudioTrackViewParts 
    {
        /// <summary>
        /// True if selection change events shoud be ignored. This allows
        /// programmatical selection to be restored after a SelectionChanged event.
        /// </summary>
        public bool SuspendSelectionEvents;

        /// <summary>
        /// The control containing the AudioClipViews.
        /// </summary>
        public ListBox ListBox;

        /// <summary>
        /// Adorner used to create gaps between tracks - for dragging a track. This can be created and destroyed.
        /// </summary>
        public SolidRectAdorner Adorner;

        /// <summary>
        /// Allow the view model to request the creation of the adorner at runtime.
        /// </summary>
        public Action CreateAdorner;

        /// <summary>
        /// Allow the view mode to request the removal of the Adorner.
        /// </summary>
        public Action RemoveAdorner;
    }
}
