/*
 * State during a scale drag. It holds the selected items, the fixed screen-space anchor the scale
 * centres on, and the last mouse point from which each move's ratio is measured.
 */
using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateResizing : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }
        public Point Anchor { get; private set; }
        public Point LastMousePos { get; private set; }

        public DrawingStateResizing(IEnumerable<DrawingObject> SelectedItems, Point Anchor, Point LastMousePos)
        {
            this.SelectedItems = SelectedItems;
            this.Anchor = Anchor;
            this.LastMousePos = LastMousePos;
        }
    }
}
