/*
 * Vertex tool state with nothing selected, holding no data.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateVertex : DrawingEditorState
    {
        public DrawingStateVertex()
        { }
    }
}
