// Stands in for the transition base class of the animated content switcher library.
using System;
using System.Windows;

namespace Transitionals
{
    /// <summary>
    /// How a TransitionElement moves from its old content to its new one.
    /// </summary>
    public abstract class Transition
    {
        protected Transition()
        {
            Duration = new Duration(TimeSpan.FromSeconds(0.3));
        }

        public Duration Duration { get; set; }

        /// <summary>
        /// Duration as a time span; Automatic or Forever fall back to 0.3 s so the transition
        /// always ends.
        /// </summary>
        internal Duration EffectiveDuration
        {
            get { return Duration.HasTimeSpan ? Duration : new Duration(TimeSpan.FromSeconds(0.3)); }
        }

        /// <summary>
        /// Animates oldContent out and newContent (may be null) in over an area of the given size,
        /// and calls completed once the old content is no longer shown.
        /// </summary>
        internal abstract void Begin(UIElement oldContent, UIElement newContent, Size size, Action completed);
    }
}
