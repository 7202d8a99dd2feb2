/*
 * Handles mouse input while selected items are dragged in the plain selection mode. Every move
 * translates the items in drawing space through the shared command context, and release chooses
 * between plain and rotate selection.
 */
using LorsaRix.Common;
using System.Windows;
using System.Reactive;
using System.Windows.Media;
using DraviDor.Model;


namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DraggingItemsStateHandler : StateHandler<DrawingStateDraggingItems>
    {
        public DraggingItemsStateHandler(DrawingStateDraggingItems currentState, StateContext context) : base(currentState, context)
        {

        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // This is the step since the last move, scaled into drawing space; the new state then
            // carries point forward as LastMousePos.
            var offset = Vector.Multiply(point - CurrentState.LastMousePos, context.screenToDrawing());
            var world = new Matrix();
            world.Translate(offset.X, offset.Y);
            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, world, context.track);
            return new DrawingStateDraggingItems(CurrentState.SelectedItems, CurrentState.InitialMousePos, point, CurrentState.SuppressInvert);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            // Closes the current block in the project's command buffer before the drag state ends.
            context.project.CommandBuffer.ForceBlockBreak();
            // A total move of length 5 or less counts as a click and switches to rotate selection,
            // while the rotate drag handler switches back the same way.
            if ((point - CurrentState.InitialMousePos).Length <= 5d && !CurrentState.SuppressInvert)
                return new DrawingStateItemsSelectedRotate(CurrentState.SelectedItems);
            return new DrawingStateItemsSelected(CurrentState.SelectedItems);
        }
    }
}
