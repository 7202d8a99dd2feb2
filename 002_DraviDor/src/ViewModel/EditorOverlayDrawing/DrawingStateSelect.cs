using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    /// <summary>
    /// state for nothing selected
    /// </summary>
    public class DrawingStateSelect : DrawingEditorState
    {
        /// <summary>
        /// A press either drags the group of the hit item or starts a selection box.
        /// </summary>
        public DrawingStateSelect()
        { }
    }
}
