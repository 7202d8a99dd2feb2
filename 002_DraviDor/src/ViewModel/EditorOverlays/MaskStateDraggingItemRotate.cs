using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// A mask shape is dragged from rotate-handle mode. The mask twin of DrawingStateDraggingItemsRotate.
    /// </summary>
    public class MaskStateDraggingItemRotate : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// When false, a short click switches the shape back to resize handles.
        /// </summary>
        public readonly bool suppressInvert;
        public Point InitialMousePos { get; private set; }
        public Point LastMousePos { get; private set; }

        public MaskStateDraggingItemRotate(MaskShape shape, bool suppressInvert, Point initialMousePos, Point lastMousePos)
        {
            this.Shape = shape;
            this.suppressInvert = suppressInvert;
            this.InitialMousePos = initialMousePos;
            this.LastMousePos = lastMousePos;
        }
    }
}
