using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using AudioLib;
using Devices = AudioLib.AudioDevices.Devices;

namespace DraviDor.Model
{
	/// <summary>
	/// Records from the selected input device into a new file of the project; on stop the file
	/// becomes an audio clip at the position where recording started.
	/// </summary>
	public class RecordingController
	{
		private readonly AudioCaptureModule captureModule;
		private readonly BehaviorSubject<AudioRecordingState?> recordingState = new BehaviorSubject<AudioRecordingState?>(null);
		private AudioRecorder recorder;
		private Project recordingProject;

		public IObservable<AudioRecordingState?> RecordingState { get { return recordingState; } }
		public IObservable<bool> IsRecording { get { return recordingState.Select(x => x.HasValue); } }

		public RecordingController(AudioController audioController, AudioCaptureModule captureModule, ScreenState screenState, CancellationToken lifetime)
		{
			this.captureModule = captureModule;
			// Leaving the editor or closing the program ends a recording still running.
			screenState.ScreenType.Where(x => x != AppScreenType.EditClip).Subscribe(x => StopRecording(), lifetime);
			lifetime.Register(StopRecording);
		}

		public void StartRecording(Project project, Clip clip)
		{
			if (recorder != null)
				return;
			var resource = project.CreateRecordingItem();
			var startTime = clip.ThumbPosition.Current;
			var track = clip.GetEmptyAudioTrack(startTime);
			recorder = new AudioRecorder(new Devices(), captureModule.SelectedDeviceIndex(), resource);
			recordingProject = project;
			recordingState.OnNext(new AudioRecordingState { Resource = resource, StartTime = startTime, Track = track });
		}

		public void StopRecording()
		{
			if (recorder == null)
				return;
			recorder.Dispose();
			recorder = null;

			var state = recordingState.Value.Value;
			var audioClip = new AudioClip(AudioClip.AllocId()) { Source = state.Resource };
			audioClip.StartTime.Current = state.StartTime;
			audioClip.SourceLength.Current = state.Resource.Duration.Current;
			// The track views, the waveform cache and the project file find a clip's source by its
			// place in the library, so the recording joins it first.
			recordingProject.ImportedAudio.Add(state.Resource);
			recordingProject.CommandBuffer.AddAudioClip(state.Track, audioClip);
			recordingProject = null;
			recordingState.OnNext(null);
		}
	}
}
