using DraviDor.Model;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class ResizingStateHandler : StateHandler<DrawingStateResizing>
    {
        public ResizingStateHandler(DrawingStateResizing currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseMove(Point point)
        {
            // Each move applies only the change since the last event, so the steps compound to the
            // total scale since the press.
            var p1 = Point.Multiply(CurrentState.LastMousePos, context.screenToDrawing());
            var p2 = Point.Multiply(point, context.screenToDrawing());

            Point anchor = Point.Multiply(CurrentState.Anchor, context.screenToDrawing());

            Vector old = p1 - anchor;
            Vector current = p2 - anchor;

            // With anchor (0,0), last (10,20) and current (15,10), the scale is (1.5, 0.5). A move
            // onto the anchor's line would scale that axis by 0 and flatten the selection for good,
            // so it is skipped and the next move scales from the last point applied. A zero
            // previous offset on an axis leaves that axis unscaled.
            if (current.X == 0 || current.Y == 0)
                return CurrentState;
            Vector scaleVector = new Vector(old.X == 0 ? 1 : current.X / old.X, old.Y == 0 ? 1 : current.Y / old.Y);

            Matrix m = new System.Windows.Media.Matrix();
            m.ScaleAt(scaleVector.X, scaleVector.Y, anchor.X, anchor.Y);

            context.commands.TransformDrawingObjects(context.project, CurrentState.SelectedItems, context.frame, m, context.track);

            return new DrawingStateResizing(CurrentState.SelectedItems, CurrentState.Anchor, point);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            // Called on release so the commands of this resize end their block here.
            context.project.CommandBuffer.ForceBlockBreak();
            return new DrawingStateItemsSelected(CurrentState.SelectedItems);
        }
    }
}
