// Stands in for the slide transition of the animated content switcher library.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Transitionals
{
    /// <summary>
    /// The new content slides in from StartPoint while the old content slides out the other
    /// way. StartPoint is in units of the element's size: (1, 0) comes in from the right,
    /// (-1, 0) from the left.
    /// </summary>
    public class SlideTransition : Transition
    {
        public SlideTransition()
        {
            StartPoint = new Point(1, 0);
        }

        public Point StartPoint { get; set; }

        internal override void Begin(UIElement oldContent, UIElement newContent, Size size, Action completed)
        {
            double dx = StartPoint.X * size.Width;
            double dy = StartPoint.Y * size.Height;
            var duration = EffectiveDuration;

            var oldShift = new TranslateTransform();
            oldContent.RenderTransform = oldShift;
            var oldX = Animation(0, -dx, duration);
            oldX.Completed += (s, e) => completed();
            oldShift.BeginAnimation(TranslateTransform.XProperty, oldX);
            oldShift.BeginAnimation(TranslateTransform.YProperty, Animation(0, -dy, duration));

            if (newContent != null)
            {
                var newShift = new TranslateTransform(dx, dy);
                newContent.RenderTransform = newShift;
                newShift.BeginAnimation(TranslateTransform.XProperty, Animation(dx, 0, duration));
                newShift.BeginAnimation(TranslateTransform.YProperty, Animation(dy, 0, duration));
            }
        }

        private static DoubleAnimation Animation(double from, double to, Duration duration)
        {
            return new DoubleAnimation(from, to, duration)
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut }
            };
        }
    }
}
