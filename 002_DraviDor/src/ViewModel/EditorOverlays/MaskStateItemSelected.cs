using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// A mask shape is selected with resize handles. The mask twin of DrawingStateItemsSelected.
    /// </summary>
    public class MaskStateItemSelected : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }

        public MaskStateItemSelected(MaskShape shape)
        {
            this.Shape = shape;
        }
    }
}
