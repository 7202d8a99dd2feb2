using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    /// <summary>
    /// Initial state for in text
    /// </summary>
    public class DrawingStateText : DrawingEditorState
    {
        /// <summary>
        /// Carries no data, so all instances are interchangeable.
        /// </summary>
        public DrawingStateText()
        { }
    }
}
