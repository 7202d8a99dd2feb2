using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// A mask shape is dragged from resize-handle mode. The mask twin of DrawingStateDraggingItems.
    /// </summary>
    public class MaskStateDraggingItem : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// True when the press picked up a shape that was not selected, so a short click keeps
        /// the resize handles instead of switching to rotate handles.
        /// </summary>
        public readonly bool suppressInvert;
        public Point InitialMousePos { get; private set; }
        public Point LastMousePos { get; private set; }

        public MaskStateDraggingItem(MaskShape shape, bool suppressInvert, Point initialMousePos, Point lastMousePos)
        {
            this.Shape = shape;
            this.suppressInvert = suppressInvert;
            this.InitialMousePos = initialMousePos;
            this.LastMousePos = lastMousePos;
        }
    }
}
