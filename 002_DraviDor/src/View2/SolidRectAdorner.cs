/*
 * Draws a filled rectangle over an adorned element. The area and brush can be set at any time and
 * each change redraws; nothing is drawn while Fill is null.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace DraviDor.View2
{
    public class SolidRectAdorner : Adorner
    {
        Rect areaToFill;
        Brush fill;

        public Rect AreaToFill
        {
            get { return areaToFill; }
            set 
            { 
                areaToFill = value;
                InvalidateVisual();
            }
        }

        public Brush Fill
        {
            get { return fill; }
            set { fill = value; InvalidateVisual(); }
        }

        public SolidRectAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Not hit-testable, so mouse input passes through to the element underneath.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Fill != null)
            {
                drawingContext.DrawRectangle(Fill, null, AreaToFill);
            }
        }
    }
}
