/*
 * Connects camera capture to the editor. Each captured video buffer becomes a 24-bit bitmap, is
 * stretched to the device aspect when needed, and replaces the live frame buffer unless that
 * buffer is in use. After a replacement, LiveFrameUpdated fires through the dispatcher captured in
 * the constructor. The capture module gets two streams: one that is active only on the clip
 * editing screen, and one that suspends the feed during playback or while a blocking dialog is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Threading;
using DraviDor.Capture;
using DraviDor.Logging;
using DraviDor.ReactiveModel;
using DraviDor.CaptureNew;

namespace DraviDor.Model
{
	public class LiveFeedModel
	{
		public CaptureModule CaptureModule { get; private set; }
		public LiveFrameBuffer LiveFrameBuffer { get; private set; }

        private Value<bool> isPlaying = new Value<bool>(false);

		private readonly Subject<Unit> liveFrameUpdated = new Subject<Unit>();
		public IObservable<Unit> LiveFrameUpdated { get { return liveFrameUpdated; } }

		public LiveFeedModel(ScreenState screenState, ILogger logger, IntPtr mainWindow)
		{
			LiveFrameBuffer = new LiveFrameBuffer();

            var resizeIfNeeded = new Func<MediaCapture.VideoBuffer, Bitmap, Bitmap>((buffer, bmp) =>
                {
                    // If the decoder didn't output native VGA, stretch it so users can see approximately the full frame of the device
                    var needToResize = !((buffer.MediaWidth * buffer.YAspect) == (buffer.MediaHeight * buffer.XAspect));
                    var targetAspect = (double)buffer.XAspect / buffer.YAspect;
                    if (needToResize)
                    {
                        var stretched = bmp.StretchToAspect(targetAspect);
                        // The source is disposed once the stretched copy exists, so only the
                        // returned bitmap stays alive.
                        bmp.Dispose();
                        return stretched;
                    }
                    else
                    {
                        return bmp;
                    }
                });

			// Taken in the constructor, so updates raised from frameReady are posted to the thread
			// that built this model.
			var mainThreadDispatcher = Dispatcher.CurrentDispatcher;
			var frameReady = new Action<MediaCapture.VideoBuffer>(buffer =>
			{
				var bmp = new Bitmap(buffer.MediaWidth, buffer.MediaHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				buffer.CopyTo(bmp);
                bmp = resizeIfNeeded(buffer, bmp);

                // When the buffer is in use, the new frame is dropped and disposed, and no update
                // is signalled.
                if (!LiveFrameBuffer.ReplaceIfNotInUse(() => bmp))
                {
                    bmp.Dispose();
                }
                else
                {
                    mainThreadDispatcher.BeginInvoke(new Action(() => liveFrameUpdated.OnNext(Unit.unit)));
                }
            });

			var videoActive = screenState.ScreenType.Select(x => x == AppScreenType.EditClip);
			// CombineLatest gives a value only after both isPlaying and the dialog stream have
			// produced one.
			var suspendFeed = System.Reactive.Linq.Observable.CombineLatest(isPlaying, screenState.ObserveActiveDialog(), (playing, dialog) => playing || SuspendCamera(dialog.Item1));
			CaptureModule = new CaptureModule(videoActive, suspendFeed, logger, frameReady, mainWindow);
		}

        public void SetIsPlaying(bool value)
        {
            isPlaying.Current = value;
        }

		/// <summary>
		/// Suspends for any open dialog except Timelapse and ProjectSettings.
		/// </summary>
		private static bool SuspendCamera(ModalDialog currentDialog)
		{
			return
				currentDialog != ModalDialog.None &&
				currentDialog != ModalDialog.Timelapse &&
				currentDialog != ModalDialog.ProjectSettings;
		}
	}
}
