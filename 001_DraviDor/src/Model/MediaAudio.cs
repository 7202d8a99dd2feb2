/*
 * Builds the audio services together, handing the audio controller and logger to the capture
 * module and creating an empty summary cache.
 */
using AudioLib;
using DraviDor;

namespace DraviDor.Model
{
	public class MediaAudio
	{
		public AudioLib.AudioController AudioController { get; private set; }
		public AudioCaptureModule AudioCaptureModule { get; private set; }
		public AudioSummaryCache AudioSummaryCache { get; private set; }

		public MediaAudio(Logging.ILogger logger)
		{
			AudioController = new AudioController();
			AudioCaptureModule = new AudioCaptureModule(AudioController, logger);
			AudioSummaryCache = new AudioSummaryCache();
		}
	}
}
