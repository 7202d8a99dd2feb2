/*
 * In the idle rectangle state, a press only records its screen point. Creation waits for the first
 * move, and other events leave the state unchanged.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class RectangleStateHandler : StateHandler<DrawingStateRectangle>
    {
        public RectangleStateHandler(DrawingStateRectangle currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {
            return new DrawingStateRectanglePrepare(point);
        }
    }
}
