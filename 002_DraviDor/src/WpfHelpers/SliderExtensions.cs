/*
 * Lets a slider report each later change of its Value to a callback until the lifetime is
 * cancelled; the current value is not reported.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DraviDor.WpfHelpers
{
    public static class SliderExtensions
    {
        public static void WhenValueChanged(this Slider slider, CancellationToken lifetime, Action<double> valueChanged) {
            BindingListener.WhenChanged<double>(lifetime, slider, RangeBase.ValueProperty, valueChanged);
        }
    }
}
