/*
 * Vertex tool state with items selected but no handle being dragged. It holds the selection whose
 * vertex handles can be grabbed.
 */
using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateVertexItemsSelected : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }

        public DrawingStateVertexItemsSelected(IEnumerable<DrawingObject> SelectedItems)
        {
            this.SelectedItems = SelectedItems;
        }
    }
}
