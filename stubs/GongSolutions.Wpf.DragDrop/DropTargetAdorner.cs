// Stands in for the drop target adorner base class of the ItemsControl drag-and-drop library.
using System.Windows;
using System.Windows.Documents;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>
    /// Drawn over the drop target during a drag. The library creates it through the
    /// constructor taking the adorned element, sets DropInfo before the first render and again,
    /// with a redraw, on every drag-over.
    /// </summary>
    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            IsHitTestVisible = false;
            // Clipped like the adorned element, so nothing is drawn outside a scrolled view.
            IsClipEnabled = true;
        }

        public DropInfo DropInfo { get; internal set; }
    }
}
