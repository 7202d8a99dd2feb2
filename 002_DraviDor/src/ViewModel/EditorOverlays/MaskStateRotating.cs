using DraviDor.Model;
using DraviDor.ViewModel.EditorOverlayDrawing;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlays
{
    /// <summary>
    /// A rotate handle of a mask shape is dragged. The mask twin of DrawingStateRotating.
    /// </summary>
    public class MaskStateRotating : DrawingEditorState
    {
        public MaskShape Shape { get; private set; }
        /// <summary>
        /// anchor is the screen-space centre of the shape bounds. Each move rotates by the angle
        /// swept since LastMousePos.
        /// </summary>
        public readonly Point anchor;
        public Point LastMousePos { get; private set; }

        public MaskStateRotating(MaskShape shape, Point anchor, Point lastMousePos)
        {
            this.Shape = shape;
            this.anchor = anchor;
            this.LastMousePos = lastMousePos;
        }
    }
}
