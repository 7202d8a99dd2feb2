/*
 * Idle polygon state, where the next press creates a path.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStatePolygon : DrawingEditorState
    {
        public DrawingStatePolygon()
        { }
    }
}
