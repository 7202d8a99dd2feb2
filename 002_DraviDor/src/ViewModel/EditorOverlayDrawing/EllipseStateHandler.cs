/*
 * In the idle ellipse state, a press only records its screen point. No object is created until the
 * mouse moves, and other events leave the state unchanged.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class EllipseStateHandler : StateHandler<DrawingStateEllipse>
    {
        public EllipseStateHandler(DrawingStateEllipse currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {
            return new DrawingStateEllipsePrepare(point);
        }
    }
}
