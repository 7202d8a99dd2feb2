/*
 * Idle freehand state, where a press starts a new path.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateFreehand : DrawingEditorState
    {
        public DrawingStateFreehand()
        { }
    }
}
