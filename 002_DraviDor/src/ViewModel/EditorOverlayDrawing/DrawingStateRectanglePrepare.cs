/*
 * Press recorded with the rectangle tool but nothing moved yet, so no object has been created.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateRectanglePrepare : DrawingEditorState
    {
        public Point InitialMousePos { get; private set; }
        public DrawingStateRectanglePrepare(Point InitialMousePos)
        {
            this.InitialMousePos = InitialMousePos;
        }
    }
}
