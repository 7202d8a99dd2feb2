using System;
using System.Collections.Generic;
using DraviDor.ReactiveModel;

namespace DraviDor.Model
{
	/// <summary>
	/// An audio file being recorded: its duration grows and its waveform peaks (1600 a second)
	/// are added while the recorder writes it.
	/// </summary>
	public class RecordingAudioProjectResource : AudioProjectResource
	{
		public Value<TimeSpan> Duration { get; private set; }
		public List<byte> SummaryData { get; private set; }

		public RecordingAudioProjectResource(Project project, string relativePath)
			: base(project, relativePath)
		{
			Duration = new Value<TimeSpan>(TimeSpan.Zero);
			SummaryData = new List<byte>();
		}
	}
}
