/*
 * Idle rectangle state, where a press records its point.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateRectangle : DrawingEditorState
    {
        public DrawingStateRectangle()
        { }
    }
}
