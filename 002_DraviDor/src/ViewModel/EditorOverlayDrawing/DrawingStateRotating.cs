/*
 * State during a rotation drag. It holds the selected items, the screen-space pivot and the
 * previous mouse point, so each move rotates by the angle swept since that point.
 */
using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateRotating : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }
        public Point Anchor { get; private set; }
        public Point LastMousePos { get; private set; }

        public DrawingStateRotating(IEnumerable<DrawingObject> SelectedItems, Point Anchor, Point LastMousePos)
        {
            this.SelectedItems = SelectedItems;
            this.Anchor = Anchor;
            this.LastMousePos = LastMousePos;
        }
    }
}
