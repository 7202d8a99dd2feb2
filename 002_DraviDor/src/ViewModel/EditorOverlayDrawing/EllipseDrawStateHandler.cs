/*
 * Handles input while an ellipse is dragged out. Each move resizes the existing object to the box
 * between the press point and the cursor, and a release returns to the idle ellipse tool.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class EllipseDrawStateHandler : StateHandler<DrawingStateEllipseDraw>
    {
        public EllipseDrawStateHandler(DrawingStateEllipseDraw currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateEllipse();
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The box is always measured from the original press point, so the transform is
            // absolute, not cumulative. This call passes false, whereas the prepare handler passes
            // true.
            context.commands.DrawingSetTransform(
                context.project,
                CurrentState.Shape,
                context.frame,
                DrawingHelpers.TransformForPoints(
                    CurrentState.InitialMousePos,
                    point,
                    context.screenToDrawing()),
                context.track,
                false);

            // A new state with unchanged data keeps the drag going.
            return new DrawingStateEllipseDraw(CurrentState.InitialMousePos, CurrentState.Shape);
        }
    }
}
