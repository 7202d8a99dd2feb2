using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// A mask shape is selected with rotate handles. The mask twin of DrawingStateItemsSelectedRotate.
    /// </summary>
    public class MaskStateItemSelectedRotate : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }

        public MaskStateItemSelectedRotate(MaskShape shape)
        {
            this.Shape = shape;
        }
    }
}
