/*
 * Decides what a press does while a selection is in rotate mode. Handles around the selection
 * bounds are tested first, then objects under the point, then empty space. A handle starts
 * rotation about the bounds centre, and a hit on a selected item drags the selection. A hit on
 * another item drags that item's group, and empty space starts a selection box.
 */
using System;
using System.Linq;
using DraviDor.Model;
using System.Windows;
using System.Windows.Input;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class ItemsSelectedRotateStateHandler : StateHandler<DrawingStateItemsSelectedRotate>
    {
        public ItemsSelectedRotateStateHandler(DrawingStateItemsSelectedRotate currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {

            // Bounds and handles are in screen space. Handles are tested against the raw press
            // point, and the pivot built from bounds is converted later by the rotating handler.
            var bounds = context.bounds(CurrentState.SelectedItems);
            var handles = context.handlesForBounds(bounds);

            for (int i = 0; i < handles.Length; ++i)
            {
                // Any handle starts rotation; the first one containing the point is taken.
                if (handles[i].Contains(point))
                {
                    // rotate handle selected
                    Point anchor = new Point(
                        bounds.X + bounds.Width / 2,
                        bounds.Y + bounds.Height / 2);

                    return new DrawingStateRotating(CurrentState.SelectedItems, anchor, point);
                }
            }
            
            Point drawingPoint = Point.Multiply(point, context.screenToDrawing());
            // The first object in objectsForFrame order whose hit test passes is chosen, so that
            // order decides between overlapping objects.
            var hit = context.objectsForFrame().FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));

            if (hit != null)
            {
                if (CurrentState.SelectedItems.Contains(hit))
                {
                    // drag already selected items
                    return new DrawingStateDraggingItemsRotate(CurrentState.SelectedItems, point, point, false);
                }
                else
                {
                    // drag new selection
                    return new DrawingStateDraggingItems(context.track.ObjectsGroupedWith(hit), point, point, true);
                }
            }
            else
            {
                // drag selection box

                bool extend = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                // With shift held, the box starts from the current selection; otherwise it starts
                // empty.
                return new DrawingStateDragSelect(point, point, extend ? CurrentState.SelectedItems : Enumerable.Empty<DrawingObject>());
            }
        }
    }
}
