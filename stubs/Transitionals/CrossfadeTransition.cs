// Stands in for the cross-fade transition of the animated content switcher library.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Transitionals.Controls
{
    /// <summary>
    /// The old content fades out while the new content, drawn above it, fades in.
    /// </summary>
    public class CrossfadeTransition : Transition
    {
        internal override void Begin(UIElement oldContent, UIElement newContent, Size size, Action completed)
        {
            var duration = EffectiveDuration;

            var fadeOut = new DoubleAnimation(1, 0, duration);
            fadeOut.Completed += (s, e) => completed();
            oldContent.BeginAnimation(UIElement.OpacityProperty, fadeOut);

            if (newContent != null)
            {
                newContent.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(0, 1, duration));
            }
        }
    }
}
