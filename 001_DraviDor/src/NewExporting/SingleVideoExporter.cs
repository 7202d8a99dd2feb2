using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows.Threading;
using DraviDor.Model;
using LanvoNor.NewExporting;

namespace DraviDor.NewExporting
{
	/// <summary>
	/// Exports the whole project, transitions included, into one video file. Call on the UI
	/// thread: rendering and progress run on its dispatcher, while the Windows Media encoder writes
	/// on its own thread and the AVI encoder between the dispatcher's other work.
	/// </summary>
	public class SingleVideoExporter
	{
		private ApplicationModel model;

		public SingleVideoExporter(ApplicationModel model)
		{
			this.model = model;
		}

		/// <summary>
		/// Progress runs from 0 to 1. Complete is not called after the export was cancelled.
		/// </summary>
		public void ExportProject(CancellationToken cancel, Project project, string file, int width, int height, ExportVideoFormat format, Action<double> progress, Action complete)
		{
			var renderController = model.MediaRendering.RenderController;
			// Without a registration every frame carries the trial watermark.
			bool showWatermark = !model.RegistrationConfig.IsRegistered();

			Encode(cancel, file, width, height, format, project.Fps.Current, project.GetTotalDuration(),
				AudioPlayback.GetProjectAudioStream16(project),
				(target, offset) => renderController.RenderProjectFrame(target, project, offset, FrameQuality.Raw, showWatermark),
				progress, complete);
		}

		/// <summary>
		/// Encodes duration of video at the given fps: frame n shows renderFrame at n frame
		/// lengths, the same time the encoder stamps it with, and the 16-bit stereo audio stream
		/// fills each frame's audio, with silence after its end. The audio handle is disposed
		/// when the encoder finishes. Asf writes Windows Media, UncompressedAvi a plain AVI file.
		/// </summary>
		internal static void Encode(CancellationToken cancel, string file, int width, int height, ExportVideoFormat format, double fps, TimeSpan duration, Tuple<Stream, IDisposable> audio, Action<Bitmap, TimeSpan> renderFrame, Action<double> progress, Action complete)
		{
			var settings = new NewEncoderSettings
			{
				OutputFileName = file,
				Width = width,
				Height = height,
				Fps = (int)Math.Round(fps),
			};
			// Same frame length as the encoder uses: the Windows Media encoder stamps frames with
			// TimeSpan.FromSeconds, which keeps whole milliseconds; an AVI frame lasts exactly 1/fps.
			TimeSpan frameSpan = format == ExportVideoFormat.Asf
				? TimeSpan.FromSeconds(1.0 / settings.Fps)
				: TimeSpan.FromTicks(TimeSpan.TicksPerSecond / settings.Fps);
			int totalFrames = (int)Math.Ceiling((double)duration.Ticks / frameSpan.Ticks);

			// The renderer writes 32-bit rows, the encoder takes 24-bit frames, so each frame is
			// rendered here and then drawn into the encoder's buffer.
			var frameBitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
			int frame = 0;

			NewFillVideoBufferDelegate fillVideoBuffer = videoBuffer =>
			{
				if (frame >= totalFrames)
					return false;

				renderFrame(frameBitmap, TimeSpan.FromTicks(frameSpan.Ticks * frame));
				using (Graphics g = Graphics.FromImage(videoBuffer))
				{
					g.DrawImageUnscaled(frameBitmap, 0, 0);
				}
				frame++;
				progress((double)frame / totalFrames);
				return true;
			};
			NewFillAudioBufferDelegate fillAudioBuffer = audioBuffer =>
			{
				int read = 0;
				while (read < audioBuffer.numBytes)
				{
					int count = audio.Item1.Read(audioBuffer.data, read, audioBuffer.numBytes - read);
					if (count <= 0)
						break;
					read += count;
				}
				Array.Clear(audioBuffer.data, read, audioBuffer.numBytes - read);
				return true;
			};
			Action exportComplete = () =>
			{
				audio.Item2.Dispose();
				frameBitmap.Dispose();
				if (!cancel.IsCancellationRequested)
					complete();
			};

			Action cancelEncoder = format == ExportVideoFormat.Asf
				? (Action)new NewVideoEncoder(settings, Dispatcher.CurrentDispatcher, fillVideoBuffer, fillAudioBuffer, exportComplete).Cancel
				: new AviVideoEncoder(settings, Dispatcher.CurrentDispatcher, fillVideoBuffer, fillAudioBuffer, exportComplete).Cancel;
			cancel.Register(cancelEncoder);
		}
	}
}
