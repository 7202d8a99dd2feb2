// Stands in for the time ruler and playhead of the timeline control library.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TimelineLib
{
    /// <summary>
    /// The time scale above the tracks: labelled ticks at a step that leaves room for the
    /// labels, frame ticks when frames are wide enough. Pressing and dragging on it moves the
    /// playhead.
    /// </summary>
    internal class TimelineRuler : FrameworkElement
    {
        private static readonly double[] labelSteps = { 0.1, 0.2, 0.5, 1, 2, 5, 10, 15, 30, 60, 120, 300, 600, 1800, 3600 };
        private static readonly Brush background = Freeze(new SolidColorBrush(Color.FromRgb(245, 245, 245)));
        private static readonly Pen tickPen = Freeze(new Pen(new SolidColorBrush(Color.FromRgb(140, 140, 140)), 1));
        private static readonly Brush labelBrush = Freeze(new SolidColorBrush(Color.FromRgb(80, 80, 80)));

        private readonly TimelineControl owner;

        public TimelineRuler(TimelineControl owner)
        {
            this.owner = owner;
            ClipToBounds = true;
            Height = 24;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            CaptureMouse();
            owner.SeekToViewX(e.GetPosition(this).X);
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                owner.SeekToViewX(e.GetPosition(this).X);
                e.Handled = true;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (IsMouseCaptured)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double width = ActualWidth;
            double height = ActualHeight;
            // Drawn even where there are no ticks, so the whole ruler takes clicks.
            drawingContext.DrawRectangle(background, null, new Rect(0, 0, width, height));

            double pps = owner.Pps;
            if (pps <= 0 || double.IsNaN(pps) || double.IsInfinity(pps))
            {
                return;
            }
            double offset = owner.HorizontalOffset;
            double fps = owner.Fps;

            double labelStep = labelSteps[labelSteps.Length - 1];
            foreach (double step in labelSteps)
            {
                if (step * pps >= 60)
                {
                    labelStep = step;
                    break;
                }
            }

            // Small ticks: one per frame when frames are at least 4 px apart, else a fifth of the
            // label step when that is.
            double tickStep = 0;
            if (fps > 0 && pps / fps >= 4)
            {
                tickStep = 1.0 / fps;
            }
            else if (labelStep / 5 * pps >= 4)
            {
                tickStep = labelStep / 5;
            }

            double firstSecond = offset / pps;
            double lastSecond = (offset + width) / pps;

            if (tickStep > 0)
            {
                for (long i = (long)Math.Floor(firstSecond / tickStep); i * tickStep <= lastSecond; i++)
                {
                    double x = Math.Round(i * tickStep * pps - offset) + 0.5;
                    drawingContext.DrawLine(tickPen, new Point(x, height - 4), new Point(x, height));
                }
            }

            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            var typeface = new Typeface("Segoe UI");
            for (long i = (long)Math.Floor(firstSecond / labelStep); i * labelStep <= lastSecond; i++)
            {
                double seconds = i * labelStep;
                double x = Math.Round(seconds * pps - offset) + 0.5;
                drawingContext.DrawLine(tickPen, new Point(x, height - 10), new Point(x, height));

                var text = new FormattedText(Label(seconds, labelStep), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, typeface, 10, labelBrush, pixelsPerDip);
                drawingContext.DrawText(text, new Point(x + 2, 1));
            }
        }

        /// <summary>
        /// m:ss, with tenths when the step is under a second.
        /// </summary>
        private static string Label(double seconds, double step)
        {
            var time = TimeSpan.FromSeconds(Math.Round(seconds, 3));
            string label = ((int)time.TotalMinutes).ToString(CultureInfo.InvariantCulture) + ":" + time.Seconds.ToString("00", CultureInfo.InvariantCulture);
            if (step < 1)
            {
                label += "." + (time.Milliseconds / 100).ToString(CultureInfo.InvariantCulture);
            }
            return label;
        }

        private static T Freeze<T>(T freezable) where T : Freezable
        {
            freezable.Freeze();
            return freezable;
        }
    }

    /// <summary>
    /// The playhead line across the ruler and the tracks, with a handle in the ruler. It takes no
    /// input; the ruler below it does.
    /// </summary>
    internal class PlayheadOverlay : FrameworkElement
    {
        private static readonly Brush playheadBrush = new SolidColorBrush(Color.FromRgb(220, 40, 40));
        private static readonly Pen playheadPen = new Pen(playheadBrush, 1);

        private readonly TimelineControl owner;

        static PlayheadOverlay()
        {
            playheadBrush.Freeze();
            playheadPen.Freeze();
        }

        public PlayheadOverlay(TimelineControl owner)
        {
            this.owner = owner;
            IsHitTestVisible = false;
            ClipToBounds = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            double x = owner.PlayheadViewX;
            if (double.IsNaN(x) || x < -6 || x > ActualWidth + 6)
            {
                return;
            }

            x = Math.Round(x) + 0.5;
            drawingContext.DrawLine(playheadPen, new Point(x, 0), new Point(x, ActualHeight));

            var handle = new StreamGeometry();
            using (var context = handle.Open())
            {
                context.BeginFigure(new Point(x - 6, 0), true, true);
                context.LineTo(new Point(x + 6, 0), true, false);
                context.LineTo(new Point(x, 9), true, false);
            }
            handle.Freeze();
            drawingContext.DrawGeometry(playheadBrush, null, handle);
        }
    }
}
