/*
 * Lets timeline clips on one video track be dragged and dropped with the mouse. The clip's id is
 * read from the dragged element's Tag, its data is packed into a DraggedVideoItem, and the clip is
 * deleted from the track as soon as the drag starts. During the drag, DragOver keeps the item's
 * scale and start time up to date for the drop adorner. Drop then inserts the clip again at the
 * new time and selects it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using DraviDor.Controllers.EditorCtrl.DragDrop;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using GongSolutions.Wpf.DragDrop;
using Relational2;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
    /// <summary>
    /// Pixel X positions become times by dividing by pps.Current, which is pixels per second.
    /// </summary>
    public class VideoTrackDragController : IDragSource, IDropTarget
    {
        private readonly VideoTrack track;
        private readonly ViewState viewState;
        private readonly Value<double> pps;

        public VideoTrackDragController( VideoTrack track, ViewState viewState, Value<double> pps)
        {
            this.track = track;
            this.viewState = viewState;
            this.pps = pps;
        }

        public void StartDrag( DragInfo dragInfo )
        {
            var sourceItem = (FrameworkElement)dragInfo.SourceItem;
            int clipId = (int)sourceItem.Tag;

            dragInfo.Data = new DraggedVideoItem(clipId, dragInfo.ItemDragStartPosition.X, track);
            dragInfo.Effects = DragDropEffects.Move;
            // The clip leaves the track here, so Drop must insert it again.
            track.Clips.Delete(x => x.id == clipId);
        }

        public void Drop( DropInfo dropInfo )
        {
            var draggedItem = (DraggedVideoItem)dropInfo.Data;
            // Subtracting the grab offset keeps the clip's left edge under the cursor. For
            // example, X 300, offset 100 and 50 pps give 4 seconds.
            var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - draggedItem.MouseDragXOffset) / pps.Current);

            // The clip keeps its id, resource, sourceStart and length; only its startTime changes.
            track.Clips.Insert(new { id = draggedItem.clipId, resource = draggedItem.tuple.resource, startTime = startTime, sourceStart = draggedItem.tuple.sourceStart, length = draggedItem.tuple.length });

            viewState.ApplySelectionChange( SetDelta.SingleAdded(new SelectedTimelineObject(track, RTuple.MakeSingle("id", draggedItem.clipId))), track );
        }

        public void DragOver(DropInfo dropInfo)
        {
            if (dropInfo.Data is DraggedVideoItem)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = typeof(VideoDropAdorner);

                var draggedItem = (DraggedVideoItem)dropInfo.Data;
                // The scale is refreshed on every move, so a zoom change during the drag is picked
                // up.
                draggedItem.SetPps(pps.Current);

                var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - draggedItem.MouseDragXOffset) / pps.Current);
                draggedItem.SetStartTime( startTime );
            }
            else
                dropInfo.Effects = DragDropEffects.None;
        }

    }
}
