/*
 * Builds the timeline strip for one drawing track. It is a left-aligned grid holding a lazily
 * rendered frame list and a 10-pixel resize thumb on the right, and the list's right margin of 10
 * leaves room for the thumb. Attach wires the strip to the model: frame width follows the
 * pixels-per-frame stream, frames are drawn by the thumbnail renderer, dragging the thumb sets the
 * track length, and frame selection is kept in step in both directions with the shared view state.
 * Each call to Attach adds another set of handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reactive.Linq;
using System.Linq;
using System.Threading;
using System.Windows.Media;
using DraviDor.Model;
using DraviDor.Controllers.EditorCtrl.Timeline;

namespace DraviDor.View2.Tracks
{
    public class DrawingTrackParts
    {
        public Grid ContainerGrid;
        public Thumb ResizeThumb;
        public LazyFrameList FrameList;

        public DrawingTrackParts()
        {
            ContainerGrid = new Grid();
            ContainerGrid.HorizontalAlignment = HorizontalAlignment.Left;
            ContainerGrid.Background = Brushes.Transparent;

            ResizeThumb = new Thumb();
            ResizeThumb.Cursor = Cursors.SizeWE;
            ResizeThumb.HorizontalAlignment = HorizontalAlignment.Right;
            ResizeThumb.Height = 50;
            ResizeThumb.Width = 10;

            FrameList = new LazyFrameList();
            FrameList.Height = 50;
            FrameList.Margin = new Thickness(0, 0, 10, 0);
            FrameList.Background = Brushes.Transparent;

            ContainerGrid.Children.Add(ResizeThumb);
            ContainerGrid.Children.Add(FrameList);
        }

        private static int GetTargetSize(LazyFrameList frameList, double xOffset)
        {
            // Converts a pointer x offset to a frame count in whole frames: with FrameWidth 20,
            // x=95 gives 4, and a pointer left of the list gives 0.
            var rawIndex = (int)(xOffset / frameList.FrameWidth);
            return Math.Max(0, rawIndex);
        }

        /// <summary>
        /// Returns a disposable that removes the DragDelta handler it adds.
        /// </summary>
        private IDisposable SubscribeToThumbDrag(Action<int> trackLengthChanged) {
            DragDeltaEventHandler deltaHandler = (object sender, DragDeltaEventArgs e) => {
                    if (trackLengthChanged != null) {
                        // The new length comes from the mouse position over the frame list rather
                        // than from the drag delta, and the callback fires only when that length
                        // differs from the current frame count.
                        var targetLength = GetTargetSize(FrameList, Mouse.GetPosition(FrameList).X);
                        if (targetLength != FrameList.NumFrames)
                            trackLengthChanged(targetLength);
                    }
            };
            ResizeThumb.DragDelta += deltaHandler;
            return new DelegateDisposable(() => {
                ResizeThumb.DragDelta -= deltaHandler;
            });
        }

        public void Attach(CancellationToken lifetime, ApplicationModel appModel, Project project, Clip clip, DrawingTrack track, IObservable<double> pixelsPerFrameStream) {
            FrameList.NumFrames = track.Length.Current;

            pixelsPerFrameStream.Subscribe(x => {
                FrameList.FrameWidth = x;
            });

            FrameList.RenderFunc = (index, buffer) => {
                appModel.MediaRendering.ThumbRenderer.Render(project, clip, track, index, buffer);
            };

            SubscribeToThumbDrag((length) => {
                track.Length.Current = length;
                // invalidate other frame images
                appModel.MediaRendering.ThumbRenderer.InvalidateTrack(track);
            });

            // Guards against echo: while a view-state change is applied to the list below, the
            // list's own selection event must not write it back to the view state.
            bool suspendSelectionEvents = false;

            FrameList.SelectedIndicesChanged += (a,b) => {
                if (!suspendSelectionEvents) {
                    // Each selected index becomes a SelectedTimelineObject for a new DrawingFrame
                    // of this track, and the result replaces the whole shared selection.
                    var selectedObjects = FrameList.SelectedIndices.Select(x => new SelectedTimelineObject(track, new DrawingFrame(track, x)));
                    appModel.ScreenState.ViewState.SelectedTimelineItems.ReplaceWith(selectedObjects);
                }
            };

            SelectionHelpers.WatchChanges<DrawingFrame>(lifetime, appModel.ScreenState.ViewState, track, (added, removed) => {
                suspendSelectionEvents = true;
                var nowSelected = added.Select(x => x.Index);
                var unselected = removed.Select(x => x.Index);
                
                // Indices removed in the view state are dropped and added ones are merged in,
                // while others are kept; with {1,2,3} selected, {2} removed and {5} added, the
                // result is {1,3,5}.
                var newSelection = FrameList.SelectedIndices.ToList().Except(unselected).Union(nowSelected);
                FrameList.SelectedIndices = newSelection.ToList();
                suspendSelectionEvents = false;
            });
        }
    }
}
