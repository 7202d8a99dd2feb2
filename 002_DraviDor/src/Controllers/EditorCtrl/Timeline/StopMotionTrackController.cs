/*
 * Wires a stop-motion track to its lazy frame list view: frame count, sizing, thumbnail rendering,
 * frame drag-and-drop and selection. Build keeps NumFrames, Height and FrameWidth current, renders
 * thumbnails through the shared thumb renderer, and invalidates them when asked. Selection flows
 * both ways between the view's SelectedIndices and the shared timeline selection. A suspend flag
 * stops each direction from echoing back into the other. DropFrames moves frames inside one
 * command block, then refreshes thumbnails and reselects the moved frames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using DraviDor.View;
using DraviDor.View2;
using DraviDor.ViewModel;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Transitionals;
using DraviDor.View2.Tracks;
using System.Collections;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
    public static class StopMotionTrackController
    {
        public static void Build(CancellationToken lifetime, StopMotionTrack track, LazyFrameList view, Project project, Clip clip, ApplicationModel appModel,
            ClipSizes clipSizes, ViewState viewState)
        {
            view.HorizontalAlignment = HorizontalAlignment.Left;

            // FrameList
            view.NumFrames = track.Frames.Count;
            // Any change simply recounts the frames, so the view holds no per-frame data from this
            // code.
            CollectionObserver.Watch(track.Frames, lifetime, a => { view.NumFrames = track.Frames.Count; });
            clipSizes.StopMotionHeight.Subscribe(x => { view.Height = x; }, lifetime);
            clipSizes.PixelsPerFrame.Subscribe(x => { view.FrameWidth = x; }, lifetime);
            appModel.ScreenState.ViewModelMessaging.ThumbInvalidated.Subscribe(x =>
            {
                if (x.Item1 == track)
                {
                    appModel.MediaRendering.ThumbRenderer.InvalidateTrack(x.Item1);
                    view.InvalidateVisual();
                }
            }, lifetime);
            // The view asks for a frame index and a buffer to fill. Rendering that frame of this
            // track is handed to the thumb renderer.
            view.RenderFunc = (index, buffer) =>
            {
                appModel.MediaRendering.ThumbRenderer.Render(project, clip, track, index, buffer);
            };


            var trackId = track.Id;
            // Both closures below capture this flag. It is true while this code sets
            // SelectedIndices itself, so the SelectedIndicesChanged handler does not publish that
            // change back into the shared selection.
            bool suspendSelectionEvents = false;

            FrameListDragHelper.InitDragHandler(view, trackId);
            // The dropped frames may come from any stop-motion track in this clip, looked up by
            // id. A drop from an unknown track id is ignored.
            FrameListDragHelper.InitDropHandler(view, (sourceTrackId, sourceIndices, dropIndexAfterRemove) =>
            {
                var sourceTrack = clip.Tracks.OfType<StopMotionTrack>().FirstOrDefault(x => x.Id == sourceTrackId);
                if (sourceTrack != null)
                {
                    DropFrames(appModel, project, clip, view, ref suspendSelectionEvents, sourceTrack, sourceIndices, track,
                        dropIndexAfterRemove, viewState);
                }
            });

            EventObserver.Listen(lifetime, view, "SelectedIndicesChanged", delegate
            {
                if (!suspendSelectionEvents)
                {
                    // The shared selection stores each frame object together with its track, not
                    // the index.
                    var selectedItems = view.SelectedIndices.Select(x => new SelectedTimelineObject(track, track.Frames[x]));
                    viewState.SelectedTimelineItems.ReplaceWith(selectedItems);
                }
            });

            SelectionHelpers.WatchChanges(lifetime, viewState, track, (Action<IEnumerable<Model.Frame>, IEnumerable<Model.Frame>>)((added, removed) =>
            {
                suspendSelectionEvents = true;
                var addedIndices = added.Select(x => track.Frames.IndexOf(x));
                var removedIndices = removed.Select(x => track.Frames.IndexOf(x));
                // Example: the view has {1,2} selected, the frame at 2 is deselected and the frame
                // at 5 is selected, giving {1,5}.
                var changedIndices = view.SelectedIndices.ToList().Except(removedIndices).Union(addedIndices);
                view.SelectedIndices = changedIndices.ToList();
                suspendSelectionEvents = false;
            }));
        }

        private static void DropFrames(ApplicationModel appModel, Project project, Clip clip, LazyFrameList view, ref bool suspendSelectionEvents,
                StopMotionTrack sourceTrack, IEnumerable<int> sourceIndices, StopMotionTrack targetTrack,
                int dropIndexAfterRemove, ViewState viewState)
        {
            // Sort Indices
            var sortedSourceFrames = sourceIndices.OrderBy(x => x)
                .Select(x => sourceTrack.Frames[x])
                .ToList();

            // The deletes and inserts are recorded inside one command-buffer block.
            project.CommandBuffer.BeginBlock();

            sortedSourceFrames.ForEach(frame =>
            {
                FrameCommands.DeleteFrame(project.CommandBuffer, appModel, sourceTrack, frame);
            });

            // dropIndexAfterRemove is a target index counted after the deletions, so consecutive
            // inserts keep the order. For example, frames taken from indices 4 and 1 with drop
            // index 2 land at 2 and 3, in the order 1, 4.
            int currentIndex = dropIndexAfterRemove;
            foreach (var frame in sortedSourceFrames)
            {
                FrameCommands.InsertExistingFrame(project.CommandBuffer, frame, targetTrack, currentIndex, appModel);
                currentIndex++;
            }

            project.CommandBuffer.EndBlock();

            // Invalidate Track Thumbs

            for (int i = 0; i < sourceTrack.Frames.Count; i++)
            {
                // Every index of both tracks is invalidated, because deletions and inserts shift
                // positions. When source and target are the same track, it is walked twice.
                appModel.MediaRendering.ThumbRenderer.Invalidate(clip, sourceTrack, i);
            }
            for (int i = 0; i < targetTrack.Frames.Count; i++)
            {
                appModel.MediaRendering.ThumbRenderer.Invalidate(clip, targetTrack, i);
            }

            // Reset Selection
            suspendSelectionEvents = true;
            // The view is cleared with suspension on, so the clear is not published. The moved
            // frames then become the shared selection, and WatchChanges sets the view's indices
            // from that.
            view.SelectedIndices = Enumerable.Empty<int>();
            suspendSelectionEvents = false;

            var selectedItems = sortedSourceFrames.Select(frame => new SelectedTimelineObject(targetTrack, frame)).ToList();
            viewState.SelectedTimelineItems.ReplaceWith(selectedItems);
        }
    }
}
