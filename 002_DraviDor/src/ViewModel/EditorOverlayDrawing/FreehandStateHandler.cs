/*
 * A press starts a freehand stroke. A new path gets the template values, is then forced to show a
 * line with no fill, starts at the press point in drawing space, and is added at the current
 * frame.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class FreehandStateHandler : StateHandler<DrawingStateFreehand>
    {
        public FreehandStateHandler(DrawingStateFreehand currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {
            var s = new PathObject();
            context.commands.SetTemplateValues(context.project, s);

            // These values are set after the template so they override whatever the template
            // supplied.
            s.HasLine.Current = true;
            s.FillType.Current = FillType.None;
            s.StartPoint = Point.Multiply(point, context.screenToDrawing());

            context.commands.AddDrawingObject(context.project, s, context.track, context.frame);

            return new DrawingStateFreehandDrawing(s);
        }
    }
}
