/*
 * State while a rectangle is dragged out. It holds the screen press point and the already-added
 * path, whose transform each move replaces.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateRectangleDraw : DrawingEditorState
    {
        public Point InitialMousePos { get; private set; }
        public PathObject Shape { get; private set; }

        public DrawingStateRectangleDraw(Point InitialMousePos, PathObject Shape)
        {
            this.InitialMousePos = InitialMousePos;
            this.Shape = Shape;
        }
    }
}
