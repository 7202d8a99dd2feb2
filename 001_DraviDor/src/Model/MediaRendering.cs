/*
 * Wires the video cache, render controller and thumbnail renderer together. The controller reads
 * project frames through the nested provider and video frames from the cache by time in seconds.
 * It also watches a subject that the perf counter methods toggle.
 */
using System.Drawing;
using DraviDor.Utility;
using System.Drawing.Imaging;
using System.Reactive.Subjects;
using DraviDor.Rendering;
using DraviDor.VideoCacheing;

namespace DraviDor.Model {
	public class MediaRendering {
		public VideoCache VideoCache { get; private set; }
		public RenderController RenderController { get; private set; }
		public MemoizingThumbRenderer ThumbRenderer { get; private set; }

		/// <summary>
		/// Starts false, so the counter stays hidden until ShowPerfCounter; BehaviorSubject gives
		/// late subscribers the latest value.
		/// </summary>
		BehaviorSubject<bool> perfCounterVisible = new BehaviorSubject<bool>(false);

		public MediaRendering(System.IntPtr renderWindowHandle, bool forceSoftwareRendering, Logging.ILogger logger)
		{
			VideoCache = new VideoCache();

			var renderFrameProvider = new RenderFrameProvider();
			// The two pool limits are 10 MiB each; video frames are taken from
			// VideoCache at the requested time in seconds.
			RenderController = new RenderController(renderWindowHandle, forceSoftwareRendering, CacheSettings.RenderTargetPoolCapacity, CacheSettings.BitmapPoolCapacity, perfCounterVisible, renderFrameProvider, (path, time) => VideoCache.GetFrame(path, time.TotalSeconds), logger);

			// Wraps the same controller, so thumbnails render through it.
			ThumbRenderer = new MemoizingThumbRenderer(RenderController);
		}

		public void ShowPerfCounter()
		{
			perfCounterVisible.OnNext(true);
		}

		public void HidePerfCounter()
		{
			perfCounterVisible.OnNext(false);
		}

		class RenderFrameProvider : IFrameProvider {
			/// <summary>
			/// Forwards to the project's own image cache.
			/// </summary>
			public Option<ResourceRef<Bitmap>> GetFrame(Project project, Frame frame, FrameQuality quality) =>
				project.ImageCache.GetFrameImage(frame, quality);
		}
	}
}
