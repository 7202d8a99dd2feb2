/*
 * Extends the current freehand path while the button is held. Each move converts the cursor to
 * drawing space and appends a segment, and a release ends the stroke.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class FreehandDrawingStateHandler : StateHandler<DrawingStateFreehandDrawing>
    {
        public FreehandDrawingStateHandler(DrawingStateFreehandDrawing currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseMove(Point point)
        {
            // Segments are stored in drawing coordinates, so the screen point is converted first.
            Point p = Point.Multiply(point, context.screenToDrawing());
            context.commands.AddPathSegment(CurrentState.Shape, p, context.track, context.project, true);

            return new DrawingStateFreehandDrawing(CurrentState.Shape);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateFreehand();
        }
    }
}
