/*
 * Rotates the selection during a drag. Each move converts the previous point, the current point
 * and the pivot into drawing space, measures the signed angle between them around the pivot, and
 * rotates the selected items by it. A release calls ForceBlockBreak on the command buffer and
 * returns to the rotate-selection state.
 */
using DraviDor.Model;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class RotatingStateHandler : StateHandler<DrawingStateRotating>
    {
        public RotatingStateHandler(DrawingStateRotating currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseMove(Point point)
        {
            var p1 = Point.Multiply(CurrentState.LastMousePos, context.screenToDrawing());
            var p2 = Point.Multiply(point, context.screenToDrawing());

            Point anchor = Point.Multiply(CurrentState.Anchor, context.screenToDrawing());

            // AngleBetween returns degrees between -180 and 180, which is the unit RotateAt takes.
            // For example, pivot (0,0), previous (10,0) and current (0,10) give 90. Only the
            // increment since the previous point is applied.
            double angle = Vector.AngleBetween(p1 - anchor, p2 - anchor);

            Matrix m = new System.Windows.Media.Matrix();
            m.RotateAt(angle, anchor.X, anchor.Y);

            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, m, context.track);

            // Storing the current point as the new previous point keeps each step incremental.
            return new DrawingStateRotating(CurrentState.SelectedItems, CurrentState.Anchor, point);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            // This is called on release, after all of this drag's transforms have been issued.
            context.project.CommandBuffer.ForceBlockBreak();
            return new DrawingStateItemsSelectedRotate(CurrentState.SelectedItems);
        }
    }
}
