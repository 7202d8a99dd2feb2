/*
 * State while an ellipse is dragged out. It holds the screen press point and the object already
 * added, whose transform each move replaces.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateEllipseDraw : DrawingEditorState
    {
        public Point InitialMousePos { get; private set; }
        public EllipseObject Shape { get; private set; }

        public DrawingStateEllipseDraw(Point InitialMousePos, EllipseObject Shape)
        {
            this.InitialMousePos = InitialMousePos;
            this.Shape = Shape;
        }
    }
}
