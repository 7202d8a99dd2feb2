/*
 * Draws the drop preview for a DraggedTitlesItem over a titles track as a green rectangle at the
 * clip's display position and width, spanning the target's full height; other drag data or targets
 * draw nothing.
 */
namespace DraviDor.Controllers.EditorCtrl.DragDrop
{
    using GongSolutions.Wpf.DragDrop;
    using System.Windows;
    using System.Windows.Media;

    public class TitlesDropAdorner : DropTargetAdorner
    {
        public TitlesDropAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var target = this.DropInfo.VisualTarget as FrameworkElement;
            var data = this.DropInfo.Data as DraggedTitlesItem;

            if (target != null && data != null)
            {
                // Position and width are seconds times pps, which stays zero until SetPps is
                // called.
                drawingContext.DrawRectangle(new SolidColorBrush(Colors.Green), null,
                    new Rect(data.DisplayPosition, 0, data.DisplayWidth, target.ActualHeight));
            }
        }
    }
}
