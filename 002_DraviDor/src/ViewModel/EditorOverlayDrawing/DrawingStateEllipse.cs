/*
 * Idle state of the ellipse tool, which waits for a press.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateEllipse : DrawingEditorState
    {
        public DrawingStateEllipse()
        { }
    }
}
