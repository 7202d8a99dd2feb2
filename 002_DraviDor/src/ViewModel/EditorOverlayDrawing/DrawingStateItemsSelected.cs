using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    /// <summary>
    /// State for when items are selected (but not being edited)
    /// </summary>
    public class DrawingStateItemsSelected : DrawingEditorState
    {
        /// <summary>
        /// A press on a handle resizes, a press on an item drags, and a press on empty space starts
        /// a selection box.
        /// </summary>
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }

        public DrawingStateItemsSelected(IEnumerable<DrawingObject> SelectedItems)
        {
            this.SelectedItems = SelectedItems;
        }
    }
}
