namespace DraviDor.Model
{
	public class RemoveAudioClipCommand : Command
	{
		private readonly AudioTrack track;
		private readonly AudioClip clip;
		private int index;

		public RemoveAudioClipCommand(AudioTrack track, AudioClip clip)
		{
			this.track = track;
			this.clip = clip;
		}

		public override void Apply()
		{
			index = track.AudioClips.IndexOf(clip);
			track.AudioClips.Remove(clip);
		}

		public override void Undo()
		{
			track.AudioClips.Insert(index, clip);
		}
	}
}
