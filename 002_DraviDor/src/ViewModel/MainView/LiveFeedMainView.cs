using System;
using System.Drawing;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DraviDor.CaptureNew;
using DraviDor.Imaging;
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using DraviDor.Rendering;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace DraviDor.ViewModel.MainView
{
	/// <summary>
	/// The capture tab's main content: the camera feed over the onion skin, redrawn on every new
	/// camera frame. It also answers the capture page's request to pick the live chroma key colour
	/// from the feed.
	/// </summary>
	public static class LiveFeedMainView
	{
		public static FRPViewModel Construct(Clip clip, Project project, ApplicationModel appModel, AppQueries queries)
		{
			var viewModel = new FRPViewModel { ViewName = "LiveFeedMainView" };
			var viewState = appModel.ScreenState.ViewState;
			var messaging = appModel.ScreenState.ViewModelMessaging;

			Bitmap buffer = null;
			WriteableBitmap image = null;
			// Without a camera frame yet the image keeps what it showed.
			Action render = () =>
			{
				if (LiveFrameRenderer.RenderLiveFrame(buffer, appModel, project, clip, queries, viewState))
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
			viewModel.AddToDisposeList(appModel.LiveFeedModel.LiveFrameUpdated.Subscribe(a => render()));
			viewModel.AddToDisposeList(Disposable.Create(() => buffer.Dispose()));

			// Picking: a request starts it on the image, every move gives the location (0..1 of the
			// image) and the click picks the colour there.
			var pickLocation = new Point(0, 0);
			viewModel.RegisterConstant("StartPicking", messaging.RequestLivePickColor);
			viewModel.RegisterCommand("UpdatePickLocation").Subscribe(x => pickLocation = (Point)x);
			viewModel.RegisterCommand("PickOk").Subscribe(a =>
			{
				// The feed alone as laid out on screen, without onion skin and keying, so the key
				// colour itself is picked.
				using (var feed = new Bitmap(buffer.Width, buffer.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
				{
					appModel.LiveFeedModel.LiveFrameBuffer.WithLatest(sample =>
					{
						if (sample != null)
							appModel.MediaRendering.RenderController.RenderLiveFrame(feed, project, clip, 0, 0,
								new LiveFeedData { Image = sample, Transform = viewState.LiveTransform.Current, Opacity = 1 });
					});
					messaging.LiveColorPicked.OnNext(ColorAt(feed, pickLocation));
				}
			});

			return viewModel;
		}

		/// <summary>
		/// The colour of the pixel at a location given as 0..1 of the bitmap's width and height.
		/// </summary>
		internal static Color ColorAt(Bitmap bitmap, Point location)
		{
			var pixel = bitmap.GetPixel(
				Math.Min(bitmap.Width - 1, (int)(location.X * bitmap.Width)),
				Math.Min(bitmap.Height - 1, (int)(location.Y * bitmap.Height)));
			return Color.FromRgb(pixel.R, pixel.G, pixel.B);
		}
	}
}
