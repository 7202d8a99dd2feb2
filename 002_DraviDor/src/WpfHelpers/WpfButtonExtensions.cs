/*
 * Extension form of WpfEventObserver.ButtonClick, so a button click can be observed for a given
 * lifetime.
 */
using System;
using System.Threading;
using System.Windows;
using Button = System.Windows.Controls.Button;

namespace DraviDor.WpfHelpers
{
    public static class WpfButtonExtensions
    {
        public static void WhenClicked(this Button button, CancellationToken lifetime, Action handler)
        {
            WpfEventObserver.ButtonClick(lifetime, button, handler);
        }
    }
}
