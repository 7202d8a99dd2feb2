/*
 * With nothing selected, a press either picks the first object hit and starts dragging it together
 * with its group, or starts an empty selection box. Shift makes no difference here.
 */
using System.Linq;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class SelectStateHandler : StateHandler<DrawingStateSelect>
    {
        public SelectStateHandler(DrawingStateSelect currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {
            // Hit tests run in drawing space, so the screen point is converted first.
            Point drawingPoint = Point.Multiply(point, context.screenToDrawing());
            var hit = context.objectsForFrame().FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));

            if (hit != null)
            {
                // drag the hit item and its group
                return new DrawingStateDraggingItems(context.track.ObjectsGroupedWith(hit), point, point, true);
            }
            else
            {
                // drag selection box

                return new DrawingStateDragSelect(point, point, Enumerable.Empty<DrawingObject>());
            }
        }
    }
}
