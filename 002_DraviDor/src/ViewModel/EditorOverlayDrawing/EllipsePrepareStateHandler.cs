/*
 * Turns the first move after a press into a new ellipse. It creates the object, applies the
 * template values, adds it to the track at the current frame, sizes it to the dragged box and
 * hands over to the draw state. A release without movement creates nothing and returns to idle.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class EllipsePrepareStateHandler : StateHandler<DrawingStateEllipsePrepare>
    {
        public EllipsePrepareStateHandler(DrawingStateEllipsePrepare currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateEllipse();
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            var o = new EllipseObject();
            // The template values are set before the object is added, so it enters the track with
            // them already in place.
            context.commands.SetTemplateValues(context.project, o);

            context.commands.AddDrawingObject(context.project, o, context.track, context.frame);

            // This call passes true, whereas every later move in the draw handler passes false.
            context.commands.DrawingSetTransform(
                context.project,
                o,
                context.frame,
                DrawingHelpers.TransformForPoints(
                    CurrentState.InitialMousePos,
                    point,
                    context.screenToDrawing()),
                context.track,
                true);

            return new DrawingStateEllipseDraw(CurrentState.InitialMousePos, o);
        }
    }
}
