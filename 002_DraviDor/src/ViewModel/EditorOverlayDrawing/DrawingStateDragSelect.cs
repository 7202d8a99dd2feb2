/*
 * Immutable snapshot of a selection-box drag: the screen point where the press began, the latest
 * point, and the items the box starts from, which are empty unless extending.
 */
using System.Collections.Generic;
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateDragSelect : DrawingEditorState
    {
        public Point StartPoint { get; private set; }
        public Point CurrentPoint { get; private set; }

        public IEnumerable<DrawingObject> SelectedItems { get; private set; }

        public DrawingStateDragSelect(Point StartPoint, Point CurrentPoint, IEnumerable<DrawingObject> SelectedItems)
        {
            this.StartPoint = StartPoint;
            this.CurrentPoint = CurrentPoint;

            this.SelectedItems = SelectedItems;
        }
    }
}
