/*
 * State while one vertex handle is dragged. It holds the selected items, the index of the grabbed
 * handle and the last mouse point seen.
 */
using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateVertexDraggingHandle : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }
        /// <summary>
        /// Position of the grabbed handle within the handle list for the selected items.
        /// </summary>
        public int HandleIndex { get; private set; }
        public Point LastMousePos { get; private set; }

        public DrawingStateVertexDraggingHandle(IEnumerable<DrawingObject> SelectedItems, int HandleIndex, Point LastMousePos)
        {
            this.SelectedItems = SelectedItems;
            this.HandleIndex = HandleIndex;
            this.LastMousePos = LastMousePos;
        }
    }
}
