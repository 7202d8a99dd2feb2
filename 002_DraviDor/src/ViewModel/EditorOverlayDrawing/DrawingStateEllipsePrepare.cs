/*
 * State after a press with the ellipse tool but before any movement. No object exists yet, only
 * the press point.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateEllipsePrepare : DrawingEditorState
    {
        public Point InitialMousePos { get; private set; }
        public DrawingStateEllipsePrepare(Point InitialMousePos)
        {
            this.InitialMousePos = InitialMousePos;
        }
    }
}
