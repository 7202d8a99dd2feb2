/*
 * State for moving items with the mouse. It holds the dragged items, the screen point of the press
 * and the latest point seen.
 */
using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateDraggingItems : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }
        public Point InitialMousePos { get; private set; }
        public Point LastMousePos { get; private set; }

        /// <summary>
        /// Handlers pass true when the press picked up an item that was not yet selected, and false
        /// when it hit the existing selection.
        /// </summary>
        public bool SuppressInvert { get; private set; }

        public DrawingStateDraggingItems(IEnumerable<DrawingObject> SelectedItems, Point InitialMousePos, Point LastMousePos, bool SuppressInvert)
        {
            this.SelectedItems = SelectedItems;
            this.InitialMousePos = InitialMousePos;
            this.LastMousePos = LastMousePos;
            this.SuppressInvert = SuppressInvert;
        }
    }
}
