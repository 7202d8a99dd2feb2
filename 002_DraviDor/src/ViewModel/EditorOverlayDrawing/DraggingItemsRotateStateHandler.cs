/*
 * Handles mouse input while items are dragged from the rotate selection mode. Each mouse step
 * moves the items in drawing space through the shared command context, and release picks the next
 * selection state.
 */
using LorsaRix.Common;
using System.Windows;
using System.Reactive;
using System.Windows.Media;
using DraviDor.Model;


namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DraggingItemsRotateStateHandler : StateHandler<DrawingStateDraggingItemsRotate>
    {
        public DraggingItemsRotateStateHandler(DrawingStateDraggingItemsRotate currentState, StateContext context) : base(currentState, context)
        {

        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The offset is measured from the previous move, since each new state stores point as
            // LastMousePos; a last position of (10,10) and a new one of (13,14) give a step of
            // (3,4) before scaling.
            var offset = Vector.Multiply(point - CurrentState.LastMousePos, context.screenToDrawing());
            var world = new Matrix();
            world.Translate(offset.X, offset.Y);
            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, world, context.track);
            return new DrawingStateDraggingItemsRotate(CurrentState.SelectedItems,  CurrentState.InitialMousePos, point, CurrentState.SuppressInvert);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            context.project.CommandBuffer.ForceBlockBreak();
            // A release within 5 screen units of the press, such as a total move of (3,4), counts
            // as a click and leaves rotate mode unless SuppressInvert is set.
            if ((point - CurrentState.InitialMousePos).Length <= 5d && !CurrentState.SuppressInvert)
                return new DrawingStateItemsSelected(CurrentState.SelectedItems);
            return new DrawingStateItemsSelectedRotate(CurrentState.SelectedItems);
        }
    }
}
