/*
 * Carries the same data as the plain dragging state. It is entered from the rotate-selection state
 * when a press lands on an already selected item, and its separate type lets it get its own
 * handler.
 */
using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateDraggingItemsRotate : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }
        public Point InitialMousePos { get; private set; }
        public Point LastMousePos { get; private set; }

        /// <summary>
        /// The rotate-selection handler always passes false, because it creates this state only for
        /// hits on items that are already selected.
        /// </summary>
        public bool SuppressInvert { get; private set; }

        public DrawingStateDraggingItemsRotate(IEnumerable<DrawingObject> SelectedItems, Point InitialMousePos, Point LastMousePos, bool SuppressInvert)
        {
            this.SelectedItems = SelectedItems;
            this.InitialMousePos = InitialMousePos;
            this.LastMousePos = LastMousePos;
            this.SuppressInvert = SuppressInvert;
        }
    }
}
