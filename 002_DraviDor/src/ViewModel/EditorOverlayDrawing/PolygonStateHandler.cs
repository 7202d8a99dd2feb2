/*
 * A press starts a polygon. A new path gets the template values, starts at the press point in
 * drawing space and is added at the current frame; later presses go to the polygon-drawing
 * handler.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class PolygonStateHandler : StateHandler<DrawingStatePolygon>
    {
        public PolygonStateHandler(DrawingStatePolygon currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {
            var s = new PathObject();
            context.commands.SetTemplateValues(context.project, s);

            // Unlike the freehand tool, line and fill are left as the template set them.
            s.StartPoint = Point.Multiply(point, context.screenToDrawing());

            context.commands.AddDrawingObject(context.project, s, context.track, context.frame);

            return new DrawingStatePolygonDrawing(s);
        }
    }
}
