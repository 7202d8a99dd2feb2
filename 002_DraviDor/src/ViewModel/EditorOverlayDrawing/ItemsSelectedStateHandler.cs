/*
 * Decides what a press does when items are selected in normal mode. A bounding-box handle starts
 * resizing against the anchor that handle maps to, and a hit on a selected object drags the whole
 * selection. A hit on another object drags its group, which is added to the selection when shift
 * is held. Empty space starts a selection box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraviDor.Model;
using System.Windows;
using System.Windows.Input;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class ItemsSelectedStateHandler : StateHandler<DrawingStateItemsSelected>
    {
        public ItemsSelectedStateHandler(DrawingStateItemsSelected currentState, StateContext context)
            : base(currentState, context)
        { }

        public override DrawingEditorState MouseDown(Point point)
        {

            // Bounds and handles are in screen space, since the press point is tested against them
            // without conversion.
            var bounds = context.bounds(CurrentState.SelectedItems);
            var handles = context.handlesForBounds(bounds);

            for (int i = 0; i < handles.Length; ++i)
            {
                if (handles[i].Contains(point))
                {
                    // scale handle selected
                    Point anchor = context.anchorForHandle(bounds, i);

                    return new DrawingStateResizing(CurrentState.SelectedItems, anchor, point);
                }
            }

            Point drawingPoint = Point.Multiply(point, context.screenToDrawing());
            // The first object in objectsForFrame order that passes the hit test wins.
            var hit = context.objectsForFrame().FirstOrDefault(x => x.HitTest(drawingPoint, context.frame));

            if (hit != null)
            {
                if (CurrentState.SelectedItems.Contains(hit))
                {
                    // drag already selected items
                    return new DrawingStateDraggingItems(CurrentState.SelectedItems, point, point, false);
                }
                else
                {
                    // drag new selection
                    IEnumerable<DrawingObject> grouped = context.track.ObjectsGroupedWith(hit);

                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        // Union drops items present in both sets, and ToList evaluates it once
                        // here, so the drag state holds a fixed list instead of a query that
                        // reruns on each enumeration.
                        grouped = grouped.Union(CurrentState.SelectedItems).ToList();
                    }

                    return new DrawingStateDraggingItems(grouped, point, point, true);
                }
            }
            else
            {
                // drag selection box

                bool extend = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

                // With shift held, the box starts from the current selection; otherwise it starts
                // empty.
                return new DrawingStateDragSelect(point, point, extend ? CurrentState.SelectedItems : Enumerable.Empty<DrawingObject>());
            }
        }
    }
}
