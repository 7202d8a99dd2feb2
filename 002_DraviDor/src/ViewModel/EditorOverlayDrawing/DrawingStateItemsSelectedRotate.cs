/*
 * State for a selection in rotate mode. Here the bounding-box handles start a rotation about the
 * box centre instead of resizing.
 */
using System.Collections.Generic;
using DraviDor.Model;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateItemsSelectedRotate : DrawingEditorState
    {
        public IEnumerable<DrawingObject> SelectedItems { get; private set; }

        public DrawingStateItemsSelectedRotate(IEnumerable<DrawingObject> SelectedItems)
        {
            this.SelectedItems = SelectedItems;
        }
    }
}
