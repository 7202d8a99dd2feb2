/*
 * Caches a waveform summary for each audio file, one byte per 1/1600 s, keyed by project id and
 * resource id. PokeFile starts a background load once per key. The result is stored on the
 * caller's synchronization context, and ValidRangeChanged then reports the filled range.
 * GetWaveSummaryEntry returns 0 for data not loaded yet or past the end, so readers can keep
 * polling while loads run.
 */
using System;
using DraviDor.Utility;
using System.Collections.Generic;
using System.Threading.Tasks;
using AudioLib;
using NAudio.Wave;

namespace DraviDor.Model
{
	public class AudioSummaryCache
	{
		public const double WaveSummaryPixelsPerSecond = 1600;

		public event AudioWaveformValidRangeDelegate ValidRangeChanged;
		private Dictionary<Tuple<int, int>, byte[]> audioWaveforms = new Dictionary<Tuple<int, int>, byte[]>();
		/// <summary>
		/// Keys whose load has started but not finished; stops a second load of the same file.
		/// </summary>
		private HashSet<Tuple<int, int>> loadPending = new HashSet<Tuple<int, int>>();

		public void FlushCache()
		{
			// Only finished data is dropped; loads still pending add their result when they
			// complete.
			audioWaveforms.Clear();
		}

		public void PokeFile(Project project, int audioFileId)
		{
			var key = new Tuple<int, int>(project.ProjectId, audioFileId);

			if (!audioWaveforms.ContainsKey(key) && !loadPending.Contains(key))
			{
				loadPending.Add(key);
				LoadAudioWaveform(project, audioFileId);
			}
		}

		public byte GetWaveSummaryEntry(int projectId, int audioFileId, int index)
		{
			Tuple<int, int> key = new Tuple<int, int>(projectId, audioFileId);
			if (audioWaveforms.ContainsKey(key))
			{
				byte[] data = audioWaveforms[key];
				if (index < data.Length)
					return data[index];
				else
					return 0;
			}
			else
			{
				return 0;
			}
		}

		void LoadAudioWaveform(Project project, int audioFileId)
		{
			AudioProjectResource audioResource = project.ImportedAudio[audioFileId];
			TimeSpan? maybeProcessDuration = audioResource.GetDuration();
			if(!maybeProcessDuration.HasValue)
			{
				// With no known duration nothing loads, and the key stays in loadPending, so later
				// PokeFile calls for it do nothing.
				return;
			}

			// Load at 1600 pixels a second
			string audioFilePath = audioResource.AbsolutePath;
			AudioType audioType = audioResource.GetAudioType();
			TimeSpan duration = maybeProcessDuration.Value;
			// Path, type and duration are read here on the calling thread, so the long-running
			// task touches no project objects.
			Task<byte[]> task = Task.Factory.StartNew(() => DoLoadAudioWaveform(audioFilePath, audioType, duration),
				TaskCreationOptions.LongRunning);
			int projectId = project.ProjectId;
			// The continuation runs on the context captured here, so the dictionary and the event
			// are touched from the caller's thread; this needs a current synchronization context
			// when PokeFile is called.
			task.ContinueWith(valuesTask =>
			{
				byte[] values = valuesTask.Result;
				var key = new Tuple<int, int>(projectId, audioFileId);
				audioWaveforms.Add(key, values);
				loadPending.Remove(key);

				if(ValidRangeChanged != null)
				{
					ValidRangeChanged(projectId, audioFileId, 0, values.Length);
				}
			}, TaskScheduler.FromCurrentSynchronizationContext());
		}

		private byte[] DoLoadAudioWaveform(string filePath, AudioType audioType, TimeSpan duration)
		{
			using (var file = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				Option<WaveStream> maybeReader = StreamParsing.GetStream(file, audioType, leaveOpen: true);
				if(maybeReader.IsSome)
				{
					WaveStream reader = maybeReader.Value;

					// One entry per 1/1600 s: a 2.5 s file gives 4000 entries.
					int requiredLength = (int)(WaveSummaryPixelsPerSecond * duration.TotalSeconds);
					var result = new byte[requiredLength];

					long bytesPerSecond = reader.WaveFormat.AverageBytesPerSecond;
					long bytesPerSegment = (long)(bytesPerSecond / WaveSummaryPixelsPerSecond);

					// Byte offsets are aligned to 4-byte frames whatever the file's format.
					long bytesPerFrame = 4;
					bytesPerSegment = SampleAggregator.AlignUp(bytesPerSegment, bytesPerFrame);

					for (int i = 0; i < requiredLength; i++)
					{
						// Entry i covers bytes from bytesPerSecond*i/1600 to
						// bytesPerSecond*(i+1)/1600, both aligned down; at 176400 bytes/s, entry 1
						// spans bytes 108 to 220.
						long requiredSampleStart = (bytesPerSecond * i) / (long)WaveSummaryPixelsPerSecond;
						requiredSampleStart = SampleAggregator.AlignDown(requiredSampleStart, bytesPerFrame);

						long requiredSampleEnd = SampleAggregator.AlignDown((bytesPerSecond * (i+1)) / (long)WaveSummaryPixelsPerSecond, bytesPerFrame);

						reader.Seek(requiredSampleStart, System.IO.SeekOrigin.Begin);

						int requiredSamples = (int)(requiredSampleEnd - requiredSampleStart);
						// An empty range leaves its entry at 0.
						if (requiredSamples > 0)
						{
							var summaryData = new byte[requiredSamples];
							reader.Read(summaryData, 0, requiredSamples);

							// Box '16 bit'.  Reading a 32 bit file should still work just fine, but the waveform will appear at half-volume for it.
							result[i] = (byte)(SampleAggregator.GetMaxSample(summaryData, reader.WaveFormat.BitsPerSample / 8, typeof(short)) * 255);
						}
					}

					return result;
				}

				// An unparseable file gives an empty summary, so every lookup on it returns 0.
				return new byte[0];
			}
		}

	}
}
