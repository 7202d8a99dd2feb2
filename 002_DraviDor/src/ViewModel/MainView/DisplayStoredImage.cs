using System;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DraviDor.Imaging;
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using Point = System.Windows.Point;

namespace DraviDor.ViewModel.MainView
{
	/// <summary>
	/// The main content of every tab but capture: the clip's frame at the thumb, redrawn when the
	/// thumb moves or the clip changes. It also answers the pages' requests to pick a colour from
	/// the frame: the stop-motion frame without keying for chroma keys, the composited frame else.
	/// </summary>
	public static class DisplayStoredImage
	{
		public static FRPViewModel Construct(AppQueries queries, Project project, Clip clip, ViewModelMessaging messaging, ApplicationModel appModel)
		{
			var viewModel = new FRPViewModel { ViewName = "DisplayStoredImage" };
			var renderController = appModel.MediaRendering.RenderController;

			Bitmap buffer = null;
			WriteableBitmap image = null;
			Action render = () =>
			{
				renderController.RenderClipFrame(buffer, project, clip, clip.GetFrameIndex(clip.ThumbPosition.Current), false);
				buffer.CopyPixels32(image);
			};

			// The buffers are made at the project's render size, again when the aspect ratio changes.
			viewModel.RegisterOutput<BitmapSource>("Image", project.AspectRatio.Select(ratio =>
			{
				if (buffer != null)
					buffer.Dispose();
				var size = project.GetRenderTargetSize();
				buffer = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				image = new WriteableBitmap(size.Width, size.Height, 96, 96, PixelFormats.Bgr32, null);
				render();
				return (BitmapSource)image;
			}));
			// Values replay their current value first; the frame is already drawn.
			viewModel.AddToDisposeList(Observable.Merge(
				clip.ThumbPosition.Skip(1).Select(x => true),
				clip.FrameMultiplier.Skip(1).Select(x => true),
				project.CommandBuffer.BufferChanged.Select(x => true),
				messaging.ThumbInvalidated.Select(x => true))
				.Subscribe(a => render()));

			// Picking: the frame to pick from is drawn once when a page asks, every move sends the
			// colour under the pointer (0..1 of the image) and the click finishes.
			Tuple<object, ColorPickType> pickRequest = null;
			Bitmap pickSource = null;
			Action endPick = () =>
			{
				pickRequest = null;
				if (pickSource != null)
					pickSource.Dispose();
				pickSource = null;
			};
			viewModel.AddToDisposeList(messaging.RequestStoredPickColor.Subscribe(x =>
			{
				endPick();
				pickRequest = x;
				pickSource = new Bitmap(buffer.Width, buffer.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				var frame = clip.GetFrameIndex(clip.ThumbPosition.Current);
				if (x.Item2 == ColorPickType.StopMotion)
					renderController.RenderStopMotionWithoutAlpha(pickSource, project, clip, frame, FrameQuality.Preview);
				else
					renderController.RenderClipFrame(pickSource, project, clip, frame, false);
			}));
			viewModel.AddToDisposeList(Disposable.Create(() =>
			{
				endPick();
				buffer.Dispose();
			}));

			viewModel.RegisterConstant("StartPicking", messaging.RequestStoredPickColor.Select(x => true));
			viewModel.RegisterCommand("UpdatePickLocation").Subscribe(x =>
			{
				if (pickRequest != null)
					messaging.StoredColorPickChanged.OnNext(Tuple.Create(LiveFeedMainView.ColorAt(pickSource, (Point)x), pickRequest.Item1));
			});
			viewModel.RegisterCommand("PickOk").Subscribe(a =>
			{
				endPick();
				messaging.StoredColorPickFinished.OnNext(Unit.unit);
			});

			return viewModel;
		}
	}
}
