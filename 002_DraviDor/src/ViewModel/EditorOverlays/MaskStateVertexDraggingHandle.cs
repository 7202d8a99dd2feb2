using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// A vertex handle of a mask shape is dragged. The mask twin of DrawingStateVertexDraggingHandle.
    /// </summary>
    public class MaskStateVertexDraggingHandle : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// Index into Shape.Handles().
        /// </summary>
        public int HandleIndex { get; private set; }
        public Point LastMousePos { get; private set; }

        public MaskStateVertexDraggingHandle(MaskShape shape, int handleIndex, Point lastMousePos)
        {
            this.Shape = shape;
            this.HandleIndex = handleIndex;
            this.LastMousePos = lastMousePos;
        }
    }
}
