/*
 * Handles three vertex-editing states: idle, objects selected, and dragging a vertex handle. In
 * the idle state, a click selects the first object hit at that point. With a selection, a click on
 * one of its vertex handles starts a drag; otherwise the click reselects or returns to idle. While
 * dragging, each mouse move shifts the handle, and releasing the button returns to the selection.
 */
using System;
using System.Linq;
using System.Windows;
using DraviDor.Model;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class VertexDraggingHandleStateHandler : StateHandler<DrawingStateVertexDraggingHandle>
    {
        public VertexDraggingHandleStateHandler(DrawingStateVertexDraggingHandle currentState, StateContext context)
            : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseMove(Point point)
        {
            // The delta is measured from the previous mouse position, not from the drag start; for
            // example, last (10,10) and now (13,14) give (3,4) before the matrix is applied.
            Vector delta = Vector.Multiply(point - CurrentState.LastMousePos, context.screenToDrawing());
            context.commands.MoveDrawingVertexHandle(context.project, CurrentState.SelectedItems, context.frame, CurrentState.HandleIndex, delta, context.track);

            // Storing the current point keeps the next delta incremental, so the handle does not
            // move by the accumulated distance twice.
            return new DrawingStateVertexDraggingHandle(CurrentState.SelectedItems, CurrentState.HandleIndex, point);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            return new DrawingStateVertexItemsSelected(CurrentState.SelectedItems);
        }
    }

    public class VertexItemsSelectedStateHandler : StateHandler<DrawingStateVertexItemsSelected>
    {
        public VertexItemsSelectedStateHandler(DrawingStateVertexItemsSelected currentState, StateContext context)
            : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            // Handles are tested against the raw screen point, unlike objects, which are tested in
            // drawing coordinates; a negative index means no handle contains the point.
            int handleIndex = context.vertexHandles(CurrentState.SelectedItems).IndexOf(x => x.Contains(point));
            if (handleIndex >= 0)
            {
                return new DrawingStateVertexDraggingHandle(CurrentState.SelectedItems, handleIndex, point);
            }
            else
            {
                Point p = Point.Multiply(point, context.screenToDrawing());
                DrawingObject obj = context.objectsForFrame().FirstOrDefault(x => x.HitTest(p, context.frame));
                if (obj != null)
                {
                    // The selection is replaced by only the hit object rather than extended.
                    return new DrawingStateVertexItemsSelected(new DrawingObject[] { obj });
                }
                else
                {
                    return new DrawingStateVertex();
                }
            }
        }
    }

    public class VertexStateHandler : StateHandler<DrawingStateVertex>
    {
        public VertexStateHandler(DrawingStateVertex currentState, StateContext context)
            :base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            Point p = Point.Multiply(point, context.screenToDrawing());
            DrawingObject obj = context.objectsForFrame().FirstOrDefault(x => x.HitTest(p, context.frame));
            if (obj != null)
            {
                return new DrawingStateVertexItemsSelected(new DrawingObject[] { obj });
            }
            // A miss keeps the idle state.
            return CurrentState;
        }
    }
}
