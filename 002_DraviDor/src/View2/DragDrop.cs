/*
 * Turns a held left-button mouse move into a frame drag between LazyFrameList controls, and turns
 * a drop on such a list into one callback. DetectDragStart watches the mouse and fires once the
 * press has moved past the system drag distance. InitDragHandler uses it to start a WPF drag that
 * carries an ICA2FrameDrag snapshot of the selection. InitDropHandler highlights the nearest gap
 * during drag-over and works out the final index on drop. Each subscription returns an IDisposable
 * that removes the handlers it added.
 */
using DraviDor.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraviDor.View2
{
    public static class DetectDragStart
    {
        /// <summary>
        /// Detect when the sender has moved the mouse a certain distance from an initial
        /// point while the left mouse button was held.
        /// </summary>
        public static IDisposable Subscribe(FrameworkElement element, Action onDragStart)
        {
            // _startPoint and isMouseDown are captured by the three handlers below, so each call
            // to Subscribe keeps its own press state.
            Point _startPoint = new Point();
            bool isMouseDown = false;

            MouseEventHandler mouseMove = (s, e) =>
            {
                // this is because we are missing mouse up events when the mouse up was triggerd outside the window (there is no winforms control to capture mouse)
                if (Mouse.LeftButton == MouseButtonState.Released)
                {
                    isMouseDown = false;
                }
                if (isMouseDown)
                {
                    // GetPosition(null) measures against the window root, the same reference as
                    // the press point, so the distance stays comparable if the element moves.
                    // Example: with a minimum drag distance of 4, a move from (10,10) to (15,11)
                    // starts a drag because 5 > 4 horizontally.
                    Point currentPosition = e.GetPosition(null);
                    if (Math.Abs(currentPosition.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(currentPosition.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // isMouseDown is cleared first, so a drag that ends (or is cancelled with
                        // Escape) while the button is still held does not start again at once; a
                        // new press is needed.
                        isMouseDown = false;
                        onDragStart();
                    }
                }
            };
            MouseButtonEventHandler mouseLeftButtonDown = (s, e) =>
            {
                _startPoint = e.GetPosition(null);
                isMouseDown = true;
            };
            MouseButtonEventHandler mouseLeftButtonUp = (a, b) => { isMouseDown = false; };
            element.MouseMove += mouseMove;
            // Preview events are used for the button because LazyFrameList marks
            // MouseLeftButtonDown handled in its own override, and a handler added with += is not
            // called for a handled event.
            element.PreviewMouseLeftButtonDown += mouseLeftButtonDown;
            element.PreviewMouseLeftButtonUp += mouseLeftButtonUp;
            return new DelegateDisposable(() =>
            {
                element.MouseMove -= mouseMove;
                element.PreviewMouseLeftButtonDown -= mouseLeftButtonDown;
                element.PreviewMouseLeftButtonUp -= mouseLeftButtonUp;
            });
        }
    }

    public static class FrameListDragHelper
    {
        public static IDisposable InitDragHandler(LazyFrameList frameList, int sourceTrackId)
        {
            return DetectDragStart.Subscribe(frameList, () =>
            {
                // The payload keeps the indices as they were when the drag started, and it stores
                // the source list so the drop side can tell a move within one list from a move
                // between lists.
                DataObject data = new DataObject(typeof(ICA2FrameDrag),
                    new ICA2FrameDrag(frameList, sourceTrackId, frameList.SelectedIndices.ToList()));

                DragDropEffects allowedEffects = DragDropEffects.Move;
                // Only Move is offered; DoDragDrop does not return until the drag is dropped or
                // cancelled.
                DragDrop.DoDragDrop(frameList, data, allowedEffects);
            });
        }

        public static IDisposable InitDropHandler(LazyFrameList frameList, FrameDragCompletedDelegate handler)
        {
            DragEventHandler dragOver = (s, e) =>
            {
                // Data of any other type is refused: Effects None shows the no-drop cursor, and
                // Handled stops further handling of this DragOver.
                if (e.Data.GetData(typeof(ICA2FrameDrag)) != null)
                {
                    Point pos = e.GetPosition(frameList);
                    int dropIndex = frameList.GetClosestGap(pos.X);
                    frameList.DropHighlightIndex = dropIndex;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                    e.Handled = true;
                }
            };
            DragEventHandler dragLeave = (a, b) => frameList.DropHighlightIndex = null;
            DragEventHandler drop = (s, e) =>
            {
                if (e.Data.GetData(typeof(ICA2FrameDrag)) != null)
                {
                    ICA2FrameDrag dragData = (ICA2FrameDrag)e.Data.GetData(typeof(ICA2FrameDrag));
                    Point pos = e.GetPosition(frameList);
                    int dropIndex = frameList.GetClosestGap(pos.X);

                    int finalIndex;
                    if (dragData.DragSource != frameList)
                    {
                        finalIndex = dropIndex;
                    }
                    else
                    {
                        // Within the same list, the dragged frames that sit before the gap are
                        // removed before insertion, so the target moves left by their count.
                        // Example: dragging frames 1 and 2 to gap 5 counts 2 indices below 5,
                        // giving final index 3 among the remaining frames.
                        int numDraggedInsideRange = dragData.FrameIndices.Where(x => x < dropIndex).Count();
                        finalIndex = dropIndex - numDraggedInsideRange;
                    }

                    if (handler != null)
                    {
                        handler(dragData.SourceTrackId, dragData.FrameIndices, finalIndex);
                    }
                }

                // The highlight is cleared on every drop, including drops of data this handler
                // does not recognise.
                frameList.DropHighlightIndex = null;
            };
            frameList.AllowDrop = true;
            frameList.DragOver += dragOver;
            frameList.DragLeave += dragLeave;
            frameList.Drop += drop;
            return new DelegateDisposable(() =>
            {
                frameList.DragOver -= dragOver;
                frameList.DragLeave -= dragLeave;
                frameList.Drop -= drop;
            });
        }


    }

    public class ICA2FrameDrag
    {
        public LazyFrameList DragSource { get; private set; }
        public int SourceTrackId { get; private set; }
        public IEnumerable<int> FrameIndices { get; private set; }

        public ICA2FrameDrag(LazyFrameList dragSource, int sourceTrackId, IEnumerable<int> indices)
        {
            DragSource = dragSource;
            SourceTrackId = sourceTrackId;
            // FrameIndices gets its own list copy, so later changes to the passed sequence do not
            // alter the payload.
            FrameIndices = indices.ToList();
        }
    }
}
