/*
 * Animates a double from From to To along a curve that overshoots To and then settles back onto
 * it, for use wherever WPF accepts a DoubleAnimationBase. The two endpoints are dependency
 * properties that each default to 0. The current value is computed from the clock's progress
 * alone.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;


namespace DraviDor.View
{
    public class BackEaseAnimation : DoubleAnimationBase 
    {
        public double From
        {
            get { return (double)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(double), typeof(BackEaseAnimation),
            new UIPropertyMetadata(0.0));

        public double To
        {
            get { return (double)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(double), typeof(BackEaseAnimation),
            new UIPropertyMetadata(0.0));

        protected override System.Windows.Freezable CreateInstanceCore()
        {
            return new BackEaseAnimation();
        }

        protected override double GetCurrentValueCore(double defaultOriginValue, double defaultDestinationValue, AnimationClock animationClock)
        {
            // The origin and destination values that WPF passes in are ignored; only From and To
            // set the range.
            double from = this.From;
            double to = this.To;

            // Progress p is mirrored, so the curve runs backwards. At p=0,
            // BackEase(1,1)=1-sin(π)≈1, so interpolation is 0 and the value is From. At p=1,
            // BackEase(0,1)=0, so the value is To. At p=0.5 it gives 0.125-0.5=-0.375, so
            // interpolation is 1.375 and the value lies past To.
            double interpolation = 1 - BackEase(1 - animationClock.CurrentProgress.Value, 1);

            return from + interpolation * (to - from);
        }

        // function of f(t) = t ^ 3 - t * a * sin(t * PI)
        private double BackEase(double t, double a) {
            return (Math.Pow(t, 3) - t * a * Math.Sin(t * Math.PI));
        }
    }
}
