using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// A corner handle of a mask shape is dragged. The mask twin of DrawingStateResizing.
    /// </summary>
    public class MaskStateResizing : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// anchor and LastMousePos are in screen coordinates. Each move scales by the ratio of the
        /// new offset from anchor to the previous one.
        /// </summary>
        public readonly Point anchor;
        public Point LastMousePos { get; private set; }

        public MaskStateResizing(MaskShape shape, Point anchor, Point lastMousePos)
        {
            this.Shape = shape;
            this.anchor = anchor;
            this.LastMousePos = lastMousePos;
        }
    }
}
