using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// Vertex tool with a mask shape whose handles can be dragged. The mask twin of DrawingStateVertexItemsSelected.
    /// </summary>
    public class MaskStateVertexItemSelected : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }

        public MaskStateVertexItemSelected(MaskShape shape)
        {
            this.Shape = shape;
        }
    }
}
