/*
 * Models a clip as an ordered list of tracks plus reactive settings such as name, intro
 * transition, background color and frame multiplier. Its length is the longest track's minimum
 * duration at the project frame rate. Its frame numbers are project frames divided by the
 * multiplier, so each clip frame spans that many project frames. Background color and intro
 * transition changes pass through the shared command buffer and can be undone, while rename and
 * multiplier changes are written directly.
 */
using System;
using System.Linq;
using DraviDor.ReactiveModel;
using System.Windows.Media;

namespace DraviDor.Model
{
	public class Clip
    {
        /// <summary>
        /// InsertTrackAboveAudio places new tracks before the first audio track, so audio tracks
        /// collect at the end of this list.
        /// </summary>
        private ReactiveList<Track> tracks = new ReactiveList<Track>();
        private Project project;
        public ReactiveList<Track> Tracks { get { return tracks; } }
        private CommandBuffer commandBuffer;
        
        public int FrameCounter { get; set; }
        public Value<TransitionType> IntroTransition { get; set; }
        public TimeSpan IntroTransitionDuration { get; set; }
        public Value<Color> BackgroundColor { get; set; }
		public Value<int> FrameMultiplier { get; set; }
		public Value<string> Name { get; set; }
		public Value<TimeSpan> ThumbPosition { get; set; }
        
        public Clip(Project parent, CommandBuffer commandBuffer, string clipName)
        {
            this.project = parent;
            this.commandBuffer = commandBuffer;
            Name = new Value<string>(clipName);
            IntroTransition = new Value<TransitionType>(ClipDefaults.DefaultIntroTransition);
            FrameMultiplier = new Value<int>(ClipDefaults.DefaultFrameMultiplier);
            IntroTransitionDuration = ClipDefaults.DefaultIntroTransitionDuration;
            BackgroundColor = new Value<Color>(ClipDefaults.DefaultClipBackgroundColor);
            ThumbPosition = new Value<TimeSpan>(TimeSpan.Zero);
        }
        
        public void Rename(string newName)
		{
			Name.Current = newName;
		}
        
        public void SetBackgroundColor(Color color)
        {
            // The old value is read before the command runs, so undo restores the color as it was
            // at the time of this call.
            var oldColor = this.BackgroundColor.Current;
            this.commandBuffer.Apply(new DelegateCommand(
                () => {
                    BackgroundColor.Current = color;
                },
                () => {
                    BackgroundColor.Current = oldColor;
                }));
        }
        
        public void SetIntroTransition(TransitionType transition)
        {
            var oldType = this.IntroTransition.Current;
            this.commandBuffer.Apply(new DelegateCommand(
                  () => {
                      IntroTransition.Current = transition;
                  },
                  () => {
                      IntroTransition.Current = oldType;
                  }));
        }
        
        public void SetFrameMultiplier(int multiplier)
        {
        	// Set directly, so this change is not recorded and Undo does not revert it.
        	FrameMultiplier.Current = multiplier;
        }
        
        public TimeSpan Duration()
        {
            // Guards the empty case, since Max over an empty sequence throws.
            if (Tracks.Count == 0)
                return TimeSpan.Zero;
            return Tracks.Select(x => x.GetMinimumDuration(project.Fps.Current, FrameMultiplier.Current)).Max();
        }
        
        public int GetDurationInFrames()
        {
            // Truncates toward zero; for example, 2 s at 24 fps with multiplier 2 gives 2 × 24 / 2
            // = 24 frames.
            return (int)(Duration().TotalSeconds * project.Fps.Current / FrameMultiplier.Current);
        }
        
        public TimeSpan GetDurationOfStopMotion()
        {
            // Zero when the clip has no stop-motion tracks; otherwise the longest of those tracks
            // only.
            if (!Tracks.OfType<StopMotionTrack>().Any())
                return TimeSpan.Zero;
            return Tracks.OfType<StopMotionTrack>().Select(x => x.GetMinimumDuration(project.Fps.Current, FrameMultiplier.Current)).Max();
        }
        
        public int GetFrameIndex(TimeSpan offset)
        {
        	// Negative offsets map to frame 0 and offsets past the end are clamped to the
        	// duration, so the result can equal GetDurationInFrames. For example, 0.5 s at 24 fps
        	// with multiplier 2 gives floor(0.5 × 24 / 2) = 6.
        	if(offset < TimeSpan.Zero)
        		return 0;
        	
        	if(offset > Duration())
        		offset = Duration();
			
			return (int)Math.Floor(offset.TotalSeconds * project.Fps.Current / FrameMultiplier.Current);
        }
        
        public TimeSpan DurationOfFrames(double numFrames)
        {
        	// Inverse of frame indexing: 6 frames × 2 / 24 fps = 0.5 s; negative frame counts give
        	// zero.
        	return Max(TimeSpan.Zero, TimeSpan.FromSeconds(numFrames * FrameMultiplier.Current / project.Fps.Current));
        }
        
        private static TimeSpan Max(TimeSpan a, TimeSpan b)
        {
        	if(a < b)
        		return b;
        	return a;
        }
        
        public AudioTrack GetEmptyAudioTrack(TimeSpan emptyAfter)
        {
        	// Reuses the first audio track that is empty after the given time; if there is none, a
        	// new one with a fresh id is appended at the end.
        	var track = Tracks.OfType<AudioTrack>().FirstOrDefault(x => x.IsTrackEmptyAfter(emptyAfter));
        	if(track == null)
        	{
        		track = new AudioTrack(Track.AllocId());
        		Tracks.Add(track);
        	}
        	return track;
        }
        
        public void InsertTrackAboveAudio(Track track)
        {
        	if(Tracks.Where(x => x is AudioTrack).Count() == 0)
        	{
        		Tracks.Add(track);
        		return;
        	}
        	
        	// With audio present, the track goes directly before the first audio track, shifting
        	// the audio tracks down by one.
        	int index = Tracks.IndexOf(Tracks.First(x => x is AudioTrack));
        	Tracks.Insert(index, track);
        }
    }
    
    public static class ClipDefaults
    {
    	/// <summary>
    	/// With 2, each clip frame lasts two project frames in the conversions above.
    	/// </summary>
    	public const int DefaultFrameMultiplier = 2;
    	public const TransitionType DefaultIntroTransition = TransitionType.None;
    	public static readonly TimeSpan DefaultIntroTransitionDuration = TimeSpan.FromSeconds(1);
        public static readonly Color DefaultClipBackgroundColor = Color.FromRgb(58, 73, 153);
    }
}
