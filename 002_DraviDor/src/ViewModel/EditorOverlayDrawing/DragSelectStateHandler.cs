/*
 * Handles mouse input while a selection box is being dragged. Each move yields a new drag-select
 * state with the updated corner. Releasing selects the current frame's objects that lie fully
 * inside the box, together with any earlier selection.
 */
using System;
using System.Linq;
using LorsaRix.Common;
using System.Windows;
using System.Reactive;
using DraviDor.Model;


namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DragSelectStateHandler : StateHandler<DrawingStateDragSelect>
    {
        public DragSelectStateHandler(DrawingStateDragSelect currentState, StateContext context) : base(currentState, context)
        {

        }

        public override DrawingEditorState MouseMove(Point point)
        {
            return new DrawingStateDragSelect(CurrentState.StartPoint, point, CurrentState.SelectedItems);
        }

        public override DrawingEditorState MouseUp(Point point)
        {
            // Both corners are mapped into drawing space, and Rect orders the corners itself, so
            // dragging up or left also works.
            var selectBox = new Rect(Point.Multiply(point, context.screenToDrawing()),
                Point.Multiply(CurrentState.StartPoint, context.screenToDrawing()));
            // Union keeps each already-selected item only once.
            var items = context.objectsForFrame().Where(x => selectBox.Contains(x.DrawingSpaceBounds(context.frame))).Union(CurrentState.SelectedItems).ToList();
            if (items.Any())
                return new DrawingStateItemsSelected(items);
            // An empty box with no prior selection falls back to the plain select state.
            return new DrawingStateSelect();
        }
    }
}
