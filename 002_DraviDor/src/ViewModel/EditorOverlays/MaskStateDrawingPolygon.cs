using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// Each press adds a point to Shape, the polygon being drawn. The mask twin of DrawingStatePolygonDrawing.
    /// </summary>
    public class MaskStateDrawingPolygon : DrawingEditorState
    {
        public PolygonMaskShape Shape { get; private set; }

        public MaskStateDrawingPolygon(PolygonMaskShape shape)
        {
            this.Shape = shape;
        }
    }
}
