using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Threading;

namespace LanvoNor.NewExporting
{
	/// <summary>
	/// The uncompressed AVI counterpart of NewVideoEncoder, with the same callbacks: it starts as
	/// soon as it is constructed and writes one frame per turn of the dispatcher at background
	/// priority, so the fill callbacks and exportComplete run on the dispatcher thread and the user
	/// interface keeps drawing between frames.
	/// </summary>
	public class AviVideoEncoder
	{
		AviWriter writer;
		Dispatcher dispatcher;
		NewFillVideoBufferDelegate fillVideoBuffer;
		NewFillAudioBufferDelegate fillAudioBuffer;
		Action exportComplete;
		Bitmap videoBuffer;
		NewMediaBuffer audioBuffer = new NewMediaBuffer();
		int fps;
		int frame = 0;
		bool cancelled = false;

		public AviVideoEncoder(NewEncoderSettings settings, Dispatcher dispatcher, NewFillVideoBufferDelegate fillVideoBuffer, NewFillAudioBufferDelegate fillAudioBuffer, Action exportComplete)
		{
			this.dispatcher = dispatcher;
			this.fillVideoBuffer = fillVideoBuffer;
			this.fillAudioBuffer = fillAudioBuffer;
			this.exportComplete = exportComplete;
			fps = settings.Fps;

			// 16-bit stereo at 44100 Hz, as NewVideoEncoder takes it; a frame's audio holds at most
			// one sample more than 44100 / fps.
			audioBuffer.data = new byte[(44100 / fps + 1) * 4];
			videoBuffer = new Bitmap(settings.Width, settings.Height, PixelFormat.Format24bppRgb);

			writer = new AviWriter(settings.OutputFileName, settings.Width, settings.Height, fps, 44100, 2, 16);
			dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)WriteNextFrame);
		}

		/// <summary>
		/// A false return from the video callback, or a cancel, finishes the file.
		/// </summary>
		void WriteNextFrame()
		{
			// Frame n's audio runs from sample n * 44100 / fps to the next frame's, so sound stays
			// with the pictures where a frame holds no whole number of samples (24 fps: 1837.5).
			audioBuffer.numBytes = (int)((frame + 1L) * 44100 / fps - frame * 44100L / fps) * 4;
			fillAudioBuffer(audioBuffer);
			if (!cancelled && fillVideoBuffer(videoBuffer))
			{
				writer.WriteFrame(audioBuffer, videoBuffer);
				frame++;
				dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)WriteNextFrame);
				return;
			}

			writer.Close();
			videoBuffer.Dispose();
			exportComplete();
		}

		public void Cancel()
		{
			cancelled = true;
		}
	}
}
