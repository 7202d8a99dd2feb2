namespace DraviDor.Model
{
    using System;
    /// <summary>
    /// Notification that a particular track may have changed.
    /// </summary>
    /// <param name="track">Track that changed.</param>
    /// <param name="affectedClip">Clip that changed.</param>
    public delegate void AudioTrackChangeDelegate(AudioTrack track, AudioClip affectedClip);
    /// <summary>
    /// Notification that a particular range in an audio file has been calculated.
    /// </summary>
    /// <param name="projectId">ID of project in which audio file resides.</param>
    /// <param name="audioFileId">ID of file whose waveform has changed.</param>
    /// <param name="validRangeStartIndex">Index (zero-based) of first new sample.</param>
    /// <param name="validRangeLength">Number of new samples.</param>
    public delegate void AudioWaveformValidRangeDelegate(int projectId, int audioFileId, int validRangeStartIndex, int validRangeLength);
}
