/*
 * Front end for all rendering. The constructor picks one render factory, Direct3DFactory when it
 * is supported and allowed and GDIRenderFactory otherwise, and shares it between a StoredRenderer
 * and a LiveRenderer. The public render methods delegate to those renderers or to ProjectRenderer.
 * They can then draw a timing box and a watermark directly onto the finished GDI bitmap. The
 * perf-counter flag is pushed in from an observable and read on each render, so a change takes
 * effect from the next frame.
 */
using DraviDor.Logging;
using DraviDor.Model;
using Drawing2D;
using Drawing2D.Direct3DRenderer;
using Drawing2D.GDIRenderer;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DraviDor.Rendering
{
    public class RenderController
    {
        private IRenderFactory renderFactory;
        private LiveRenderer liveRenderer;
        private StoredRenderer storedRenderer;
        /// <summary>
        /// Holds the latest value from showPerfCounterStream and stays false until the stream first
        /// emits.
        /// </summary>
        private bool showPerfCounter;

        public RenderController(
            IntPtr hwnd,
            bool forceSoftware,
            long rtPoolCapacity,
            long bitmapPoolCapacity,
            IObservable<bool> showPerfCounterStream,
            IFrameProvider frameProvider,
            Func<string, TimeSpan, Bitmap> getVideoFrame,
            ILogger logger)
        {
            showPerfCounterStream.Subscribe(x =>
            {
                showPerfCounter = x;
            });

            // If the Direct3DFactory constructor throws, the exception is logged and
            // GDIRenderFactory is used instead. Setting forceSoftware skips the attempt entirely.
            if (Direct3DFactory.IsSupported && !forceSoftware)
            {
                try
                {
                    renderFactory = new Direct3DFactory(hwnd, rtPoolCapacity, bitmapPoolCapacity);
                }
                catch (Exception ex)
                {
                    logger.LogException(ex);
                    renderFactory = new GDIRenderFactory(rtPoolCapacity, bitmapPoolCapacity);
                }
            }
            else
                renderFactory = new GDIRenderFactory(rtPoolCapacity, bitmapPoolCapacity);
            storedRenderer = new StoredRenderer(renderFactory, frameProvider, getVideoFrame);
            liveRenderer = new LiveRenderer(renderFactory, frameProvider, getVideoFrame);
        }

        public void RenderProjectFrame(Bitmap target, Project project, TimeSpan offset, FrameQuality frameQuality, bool showWatermark)
        {
            Stopwatch sw = null;
            // Timing starts only when the counter is shown, so it measures just the render call
            // and not the overlays drawn afterwards.
            if (showPerfCounter)
            {
                sw = new Stopwatch();
                sw.Start();
            }

            ProjectRenderer.Render(
                target, 
                project, 
                offset, 
                renderFactory, 
                storedRenderer,
                frameQuality);

            if (showPerfCounter)
            {
                sw.Stop();
                RenderPerfCounter(sw, target);
            }

            // The watermark is drawn last, over both the frame and any perf counter.
            if (showWatermark)
            {
                RenderWatermark(target);
            }
        }

        public void RenderLiveFrame(Bitmap target, Project project, Clip clip, int frame, int onionSkinLayers, LiveFeedData liveFeed)
        {
            Stopwatch sw = null;
            if (showPerfCounter)
            {
                sw = new Stopwatch();
                sw.Start();
            }

            liveRenderer.RenderLive(target, project, clip, frame, onionSkinLayers, liveFeed);

            if (showPerfCounter)
            {
                sw.Stop();
                RenderPerfCounter(sw, target);
            }
        }

        public void RenderClipFrame(Bitmap target, Project project, Clip clip, int frame, bool showWatermark)
        {
            Stopwatch sw = null;
            if (showPerfCounter)
            {
                sw = new Stopwatch();
                sw.Start();
            }

            // Clip frames are always drawn at Preview quality.
            storedRenderer.RenderStored(target, project, clip, frame, FrameQuality.Preview);

            if (showPerfCounter)
            {
                sw.Stop();
                RenderPerfCounter(sw, target);
            }

            if (showWatermark)
            {
                RenderWatermark(target);
            }
        }

        public void RenderTrackFrameOverCheckers(Bitmap target, Project project, Clip clip, Track track, int frame)
        {
            // This path always uses Thumb quality.
            storedRenderer.RenderTrackOverCheckers(target, project, clip, track, frame, FrameQuality.Thumb);
        }

        public void RenderStopMotionWithoutAlpha(Bitmap target, Project project, Clip clip, int frame, FrameQuality frameQuality)
        {
            storedRenderer.RenderStopMotionWithoutAlpha(target, project, clip, frame, frameQuality);
        }

        /// <summary>
        /// Writes the elapsed milliseconds in a white box at the top-right corner, 4 px wider and
        /// taller than the text. The format drops leading zeros, so 12.345 ms shows as 12.35 and
        /// 0.5 ms as .50.
        /// </summary>
        private static void RenderPerfCounter(Stopwatch sw, Bitmap image)
        {
            using (Graphics g = Graphics.FromImage(image))
            {
                System.Drawing.Font font = new System.Drawing.Font("Courier New", 14.0f);

                var message = sw.Elapsed.TotalMilliseconds.ToString("#######.00");

                var size = g.MeasureString(message, font);
                int x = image.Width - ((int)size.Width + 4);
                g.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.White),
                    new System.Drawing.Rectangle(x, 0, ((int)size.Width) + 4, ((int)size.Height) + 4));

                g.DrawString(
                    message,
                    font,
                    new System.Drawing.SolidBrush(System.Drawing.Color.Black),
                    x,
                    0);

                font.Dispose();
            }
        }

        private static void RenderWatermark(Bitmap image)
        {
            using (Graphics g = Graphics.FromImage(image))
            {
                System.Drawing.Font font = new System.Drawing.Font("Arial", 14.0f);

                var message = "Created with trial version of Animate It!";

                var size = g.MeasureString(message, font);
                // Centers the text horizontally and puts its top a third of the way down. On a
                // 640x480 image with 300 px wide text this gives x = 170 and y = 160.
                int x = image.Width / 2 - ((int)size.Width / 2);
                int y = image.Height / 3;
                g.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.White),
                    new System.Drawing.Rectangle(x, y, ((int)size.Width) + 4, ((int)size.Height) + 4));

                g.DrawString(
                    message,
                    font,
                    new System.Drawing.SolidBrush(System.Drawing.Color.Black),
                    x,
                    y);

                font.Dispose();
            }
        }
    }
}
