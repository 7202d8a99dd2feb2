/*
 * Handles dragging titles clips within one titles track list. StartDrag wraps the clip id, the
 * mouse offset inside the item and the clip's data tuple in a DraggedTitlesItem. It then records,
 * through the project's CommandBuffer, a deletion of the clip paired with its reinsertion.
 * DragOver recomputes the item's start time on each mouse move so the drop adorner can show it.
 * Drop inserts the clip at the recomputed time and selects it. The dragged item is the state
 * carried from one call to the next.
 */
using System;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using DraviDor.Controllers.EditorCtrl.DragDrop;
using DraviDor.Model;
using DraviDor.ReactiveModel;
using Relational2;
using DragInfo = GongSolutions.Wpf.DragDrop.DragInfo;

namespace DraviDor.Controllers.EditorCtrl.Timeline
{
    public class TitlesTrackDragController : IDragSource, IDropTarget
    {
        private readonly MyTitlesTrack track;
        private readonly Project project;
        private readonly Value<double> pps;
        private readonly ViewState viewState;

        public TitlesTrackDragController(MyTitlesTrack track, Project project, Value<double> pps, ViewState viewState)
        {
            this.track = track;
            this.project = project;
            this.pps = pps;
            this.viewState = viewState;
        }

        public void StartDrag(DragInfo dragInfo)
        {
            var container = (FrameworkElement)dragInfo.SourceItem;
            var clipId = (int)container.Tag;
            var tuple = TitlesFunctions.GetDataTuple(clipId, track);
            var dragItem = new DraggedTitlesItem(clipId, dragInfo.ItemDragStartPosition.X, track, tuple, project);
            dragInfo.Data = dragItem;
            dragInfo.Effects = DragDropEffects.Move;

            // Captured before the deletion and before DragOver calls SetStartTime on the item, so
            // the inverse action puts the clip back at the time it had when the drag began.
            var initialStartTime = dragItem.StartTime;
            project.CommandBuffer.Apply(
                () =>
                {
                    TitlesFunctions.Delete(clipId, track);
                },
                () =>
                {
                    track.Clips.Insert(new { id = dragItem.clipId, type = dragItem.type, startTime=initialStartTime });
                    TitlesFunctions.InsertDataTuple(dragItem.type, dragItem.ClipTuple, track);
                }
            );
        }

        public void Drop(DropInfo dropInfo)
        {
            var dragItem = (DraggedTitlesItem)dropInfo.Data;

            // Subtracting the offset makes the clip's left edge, not the grab point, follow the
            // mouse: at X = 300 px, an offset of 50 px and 10 pixels per second, the start is (300
            // - 50) / 10 = 25 s, which then goes through GetFirstFreeSpace as in DragOver.
            var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - dragItem.MouseDragXOffset) / pps.Current);
            startTime = track.GetFirstFreeSpace(startTime);
            // Read when the drag began: the clip's rows are deleted since then.
            var duration = dragItem.duration;

            // CreateSpace and the reinsertion are recorded between one AppendBlock and EndBlock
            // pair.
            project.CommandBuffer.AppendBlock();
            track.CreateSpace(startTime, duration);
            project.CommandBuffer.Apply(
                () => 
                {
                    track.Clips.Insert(new { id = dragItem.clipId, type = dragItem.type, startTime });
                    TitlesFunctions.InsertDataTuple(dragItem.type, dragItem.ClipTuple, track);
                },
                () =>
                {
                    TitlesFunctions.Delete(dragItem.clipId, track);
                }
            );
            project.CommandBuffer.EndBlock();

            viewState.ApplySelectionChange(SetDelta.SingleAdded(new SelectedTimelineObject(track, RTuple.MakeSingle("id", dragItem.clipId))), track);
        }

        public void DragOver(DropInfo dropInfo)
        {
            if (dropInfo.Data is DraggedTitlesItem)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = typeof(TitlesDropAdorner);

                var item = (DraggedTitlesItem)dropInfo.Data;
                // The item gets the current scale before its start time, and both are recomputed
                // on every DragOver call.
                item.SetPps(pps.Current);

                var startTime = TimeSpan.FromSeconds((dropInfo.Position.X - item.MouseDragXOffset) / pps.Current);
                var firstFreeSpace = track.GetFirstFreeSpace(startTime);
                item.SetStartTime(firstFreeSpace);
            }
            else
            {
                // Any other drag data is refused by this list.
                dropInfo.Effects = DragDropEffects.None;
            }
        }
    }
}
