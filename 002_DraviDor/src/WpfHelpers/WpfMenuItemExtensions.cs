/*
 * Extension form of WpfEventObserver.MenuItemClick, so a menu item click can be observed for a
 * given lifetime.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace DraviDor.WpfHelpers
{
    public static class WpfMenuItemExtensions
    {
        public static void WhenClicked(this MenuItem menuItem, CancellationToken lifetime, Action handler)
        {
            WpfEventObserver.MenuItemClick(lifetime, menuItem, handler);
        }
    }
}
