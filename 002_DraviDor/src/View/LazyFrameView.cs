using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DraviDor.Imaging;
using Bitmap = System.Drawing.Bitmap;

namespace DraviDor.View
{
    /// <summary>
    /// Shows the frame of an ILazyFrameProvider, stretched to the element's size. The frame is
    /// fetched when the element first renders and again after each Invalidated event, into a
    /// buffer of the element's pixel size.
    /// </summary>
    public class LazyFrameView : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            "Source",
            typeof(ILazyFrameProvider),
            typeof(LazyFrameView),
            new UIPropertyMetadata((sender, e) => ((LazyFrameView)sender).SourceChanged((ILazyFrameProvider)e.OldValue)));

        public ILazyFrameProvider Source
        {
            get { return (ILazyFrameProvider)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        private Bitmap frameBmp;
        private WriteableBitmap wpfBmp;

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            int width = (int)ActualWidth;
            int height = (int)ActualHeight;
            if (Source == null || width <= 0 || height <= 0)
                return;

            // Both buffers are replaced together, only when the element's size changes.
            if (frameBmp == null || frameBmp.Width != width || frameBmp.Height != height)
            {
                if (frameBmp != null) frameBmp.Dispose();
                frameBmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                wpfBmp = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
            }

            Source.GetImage(frameBmp);
            frameBmp.CopyPixels32(wpfBmp);
            drawingContext.DrawImage(wpfBmp, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        /// <summary>
        /// Unhooks the old source so it no longer repaints this element.
        /// </summary>
        private void SourceChanged(ILazyFrameProvider oldSource)
        {
            if (oldSource != null)
                oldSource.Invalidated -= Source_Invalidated;

            if (Source != null)
                Source.Invalidated += Source_Invalidated;

            InvalidateVisual();
        }

        private void Source_Invalidated(object sender, EventArgs e)
        {
            InvalidateVisual();
        }
    }
}
