/*
 * Adds polygon vertices on presses. A press within 5 screen units of the path's start point closes
 * the path and returns to the idle polygon tool. Any other press appends a segment to that point
 * in drawing space.
 */
using DraviDor.Model;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class PolygonDrawingStateHandler : StateHandler<DrawingStatePolygonDrawing>
    {
        public PolygonDrawingStateHandler(DrawingStatePolygonDrawing currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {
            // Inverting screenToDrawing maps the start point back to the screen, so the snap
            // distance is measured in screen units regardless of zoom.
            Matrix drawingToScreen = context.screenToDrawing();
            drawingToScreen.Invert();

            Point startScreen = Point.Multiply(CurrentState.Shape.StartPoint, drawingToScreen);

            // For example, a start shown at (100,100) and a press at (103,104) are exactly 5
            // apart, which is not below 5, so a segment is added.
            if ((startScreen - point).Length < 5)
            {
                context.commands.DrawingClosePath(CurrentState.Shape, context.track);

                return new DrawingStatePolygon();
            }
            else
            {
                // Segments are stored in drawing coordinates.
                Point p = Point.Multiply(point, context.screenToDrawing());
                context.commands.AddPathSegment(CurrentState.Shape, p, context.track, context.project, true);

                return new DrawingStatePolygonDrawing(CurrentState.Shape);
            }
        }
    }
}
