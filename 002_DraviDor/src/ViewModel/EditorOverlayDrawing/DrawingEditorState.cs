using DraviDor.Model;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    /// <summary>
    /// Base type for states of the drawing editor state machine
    /// </summary>
    public abstract class DrawingEditorState
    {

    }
}
