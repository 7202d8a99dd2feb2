using System;
using System.IO;
using AudioLib;
using AudioLib.AudioDevices;
using NAudio.Wave;
using Devices = AudioLib.AudioDevices.Devices;

namespace DraviDor.Model
{
	public class AudioRecorder : IDisposable
	{
		private RecordingAudioProjectResource recordingResource;

		private long totalBytesRecorded;

		private WaveFileWriter writer;

		private IDisposable deviceListener;

		public AudioRecorder(Devices devices, int deviceIndex, RecordingAudioProjectResource recordingResource)
		{
			this.recordingResource = recordingResource;
			this.deviceListener = devices.StartListening(deviceIndex, WaveDataAvailable);
		}

		public void Dispose()
		{
			deviceListener.Dispose();
			if(writer != null)
			{
				writer.Dispose();
			}
		}

		private PipeStream summaryDataPipe = new PipeStream();

		private void WaveDataAvailable(WaveFormat format, WaveInEventArgs e)
		{
			if(writer == null)
			{
				Stream stream = new FileStream(recordingResource.AbsolutePath, FileMode.Create, FileAccess.ReadWrite);
				writer = new WaveFileWriter(stream, format);
			}
			writer.WriteData(e.Buffer, 0, e.BytesRecorded);

			totalBytesRecorded += e.BytesRecorded;

			// Duration comes from raw byte count; for example 88200 bytes at 44100 bytes per
			// second gives 2 seconds.
			double seconds = (double)totalBytesRecorded / format.AverageBytesPerSecond;
			recordingResource.Duration.Current = TimeSpan.FromSeconds(seconds);

			// Summary data gets stored at 1/1600th of a second of audio resolution
			summaryDataPipe.Write(e.Buffer, 0, e.BytesRecorded);
			// Aligning to whole frames keeps each summary segment from splitting a sample;
			// leftover bytes stay in the pipe for the next buffer.
			long bytesPerFrame = (format.BitsPerSample / 8) * format.Channels;
			long bytesPerSegment = (long)(format.AverageBytesPerSecond / AudioSummaryCache.WaveSummaryPixelsPerSecond);
			// Ensure segment size is a multiple of sample size... we may get some left-over after processing sometimes, but these get saved and added
			// on again next time around.
			bytesPerSegment = SampleAggregator.AlignUp(bytesPerSegment, bytesPerFrame);

			while(summaryDataPipe.Length >= bytesPerSegment)
			{
				byte[] data = new byte[bytesPerSegment];
				summaryDataPipe.Read(data, 0, data.Length);
				// Peaks are read as 16-bit values and scaled to a byte, one entry per segment.
				double sample = SampleAggregator.GetMaxSample(data, format.BitsPerSample/8, typeof(short));
				recordingResource.SummaryData.Add((byte)(sample * 255));
			}
		}
	}
}
