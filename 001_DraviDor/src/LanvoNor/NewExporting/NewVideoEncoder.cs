using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Drawing.Imaging;
using System.Windows;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;

namespace LanvoNor.NewExporting
{
	/// <summary>
	/// Starts encoding on its own thread as soon as it is constructed; the fill callbacks and
	/// exportComplete always run on the dispatcher thread.
	/// </summary>
	public class NewVideoEncoder
	{
		[DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
		private static extern void CopyMemory(IntPtr Destination, IntPtr Source, [MarshalAs(UnmanagedType.U4)] uint Length);

		WmvEncoderState encoderState;

		NewEncoderSettings settings;
		Dispatcher dispatcher;
		NewFillVideoBufferDelegate fillVideoBuffer;
		NewFillAudioBufferDelegate fillAudioBuffer;
		Action exportComplete;

		Thread workerThread;

		public NewVideoEncoder(NewEncoderSettings settings, Dispatcher dispatcher, NewFillVideoBufferDelegate fillVideoBuffer, NewFillAudioBufferDelegate fillAudioBuffer, Action exportComplete)
		{
			this.settings = settings;
			this.dispatcher = dispatcher;
			this.fillVideoBuffer = fillVideoBuffer;
			this.fillAudioBuffer = fillAudioBuffer;
			this.exportComplete = exportComplete;

			workerThread = new Thread(EncoderThread);
			workerThread.Start();
		}

		void EncoderThread()
		{
			// At 25 fps each frame lasts 0.04 s, and all audio and video timestamps advance by
			// this span.
			TimeSpan frameSpan = TimeSpan.FromSeconds(1.0 / settings.Fps);

			int bytesPerSampleFrame = 4;
			// Four bytes per sample frame covers 16-bit stereo at 44100 Hz; at 25 fps this gives
			// 0.04 * 176400 = 7056 bytes.
			int bufferSize = (int)(frameSpan.TotalSeconds * (44100 * bytesPerSampleFrame));
			// makes sure it aligns to the sample frame size
			bufferSize = (bufferSize / bytesPerSampleFrame) * bytesPerSampleFrame;

			// Audio parameters here must agree with the buffer size computed above: 44100 Hz, 2
			// channels, 16 bits.
			encoderState = WmvEncoding.CreateEncoder(
				settings.OutputFileName, settings.Width, settings.Height,
				settings.Fps, PixelFormat.Format24bppRgb,
				true, 44100, 2, 16, bufferSize);


			WmvEncoding.Begin(encoderState);

			bool finishedVideo = false;

			TimeSpan time = TimeSpan.Zero;
			var videoBuffer = new Bitmap(settings.Width, settings.Height, PixelFormat.Format24bppRgb);
			var audioBuffer = new NewMediaBuffer();
			audioBuffer.numBytes = bufferSize;
			audioBuffer.data = new byte[audioBuffer.numBytes];
			int frame = 0;
			while (!finishedVideo)
			{
				Trace.WriteLine("Frame " + frame + ": ");
				/*	Write the audio sample before the video sample. 
				 */
				
				dispatcher.Invoke(
					(Action)(() => { fillAudioBuffer(audioBuffer); })
				);
				// Pinned so the address stays valid while the writer copies the audio bytes.
				GCHandle handle = GCHandle.Alloc(audioBuffer.data, GCHandleType.Pinned);
				WmvEncoding.WriteSample(encoderState, 1, time.Ticks, audioBuffer.numBytes, false,
					buf =>
					{
						CopyMemory(buf, handle.AddrOfPinnedObject(), (uint) audioBuffer.numBytes);
					}
				);
				handle.Free();

				dispatcher.Invoke(
						(Action)(() =>
						{
							// A false return from the video callback ends the export; the audio
							// written just before it for this step is still kept.
							finishedVideo = !fillVideoBuffer(videoBuffer);
						})
					);

				if (!finishedVideo)
				{
					// Bits stay locked until the copy into the writer's buffer is done.
					var lockData = videoBuffer.LockBits(new Rectangle(0, 0, videoBuffer.Width, videoBuffer.Height),
						ImageLockMode.ReadOnly, videoBuffer.PixelFormat);
					/*	A bug in windows media means not to use a negative single mip map stride, which occurs
					 *	when new Bitmap is called containing pixel data from directx. Hence, take the absolute value.
					 */
					int dataSize = Math.Abs(lockData.Stride * lockData.Height);
					/*	This is the video frame being sampled. I use timestamp = sample rate * frame for this
						but it should work just fine with the real data. Make sure to give it the precise value
						or it may just crash!
					 */
					WmvEncoding.WriteSample(encoderState, 0, time.Ticks, dataSize, false,
						buf =>
						{
							CopyMemory(buf, lockData.Scan0, (uint) dataSize);
						}
					);
					videoBuffer.UnlockBits(lockData);
				}
				time += frameSpan;
				frame++;

				// Cancellation is checked only after a whole frame is written, so at most one more
				// frame is produced after Cancel.
				lock (this)
				{
					if (cancelled)
						break;
				}
			}
			// Writing is ended and the writer released even after a cancel, so a partial file is
			// finalized.
			WmvEncoding.End(encoderState);
			WmvEncoding.Dispose(encoderState);
			videoBuffer.Dispose();

			// Runs on the dispatcher thread so the caller can touch the user interface directly.
			dispatcher.Invoke((Action)(() => { exportComplete(); }));

			return;
		}

		bool cancelled = false;
		public void Cancel()
		{
			lock (this)
			{
				cancelled = true;
			}
		}
	}
}
