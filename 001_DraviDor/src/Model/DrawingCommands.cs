/*
 * Extension methods that apply drawing edits through a CommandBuffer so they can be undone. Each
 * one captures what undo needs at call time, such as an index or the previous keyframe, then runs
 * the change at once and calls the optional refresh callback. Each returns the buffer so calls can
 * be chained.
 */
using System.Windows;
using System.Collections.Generic;
namespace DraviDor.Model
{
    public static class DrawingCommands
    {
        public static CommandBuffer AddDrawingObject(this CommandBuffer commandBuffer, DrawingObject drawingObject, DrawingTrack track, System.Action refreshView)
        {
            bool hasUndone = false;
            commandBuffer.Apply(new DelegateCommand(
                    () =>
                    {
                        track.Objects.Add(drawingObject);
                        if (refreshView != null)
                            refreshView();
                    },
                () =>
                {
                    track.Objects.Remove(drawingObject);
                    if (refreshView != null)
                        refreshView();
                    hasUndone = true;
                }));
            return commandBuffer;
        }
        /// <summary>
        /// The first apply does not call refreshView, because hasUndone is still false; once an
        /// Undo sets it, a Redo inserts and refreshes.
        /// </summary>
        public static CommandBuffer InsertDrawingObject(this CommandBuffer commandBuffer, DrawingObject drawingObject, int index, DrawingTrack track, System.Action refreshView)
        {
            bool hasUndone = false;
            commandBuffer.Apply(new DelegateCommand(
                    () =>
                    {
                        // The index is fixed at call time, so a redo inserts at the same position.
                        track.Objects.Insert(index, drawingObject);
                        if(hasUndone && refreshView != null)
                            refreshView();
                    },
                () =>
                {
                    track.Objects.Remove(drawingObject);
                    if (refreshView != null)
                        refreshView();
                    hasUndone = true;
                }));
            return commandBuffer;
        }
        public static CommandBuffer DeleteDrawingObject(this CommandBuffer commandBuffer, DrawingTrack track, DrawingObject drawingObject, System.Action refreshView)
        {
            // Read before removal so that undo puts the object back at its former position.
            int index = track.Objects.IndexOf(drawingObject);
            commandBuffer.Apply(new DelegateCommand(
                    () =>
                    {
                        track.Objects.Remove(drawingObject);
                        if (refreshView != null)
                            refreshView();
                    },
                () =>
                {
                    track.Objects.Insert(index, drawingObject);
                    if (refreshView != null)
                        refreshView();
                }));
            return commandBuffer;
        }
        public static CommandBuffer SetDrawingKeyframe(this CommandBuffer commandBuffer, DrawingObject drawingObject, DrawingKeyFrame keyFrame, int frameIndex, System.Action refreshView, bool forceAppend)
        {
            // Null means the frame had no keyframe; undo then removes the entry instead of
            // restoring a value.
            DrawingKeyFrame? oldKeyFrame = null;
            
            if(drawingObject.KeyFrames.ContainsKey(frameIndex))
                oldKeyFrame = drawingObject.KeyFrames[frameIndex];

            // The shared tag merges consecutive keyframe edits into one undo step, and forceAppend
            // merges them regardless of tag. Undoing a merged block runs in reverse: if frame 5
            // held K0 and was set to K1 and then K2, undo restores K1 and then K0.
            commandBuffer.ApplyAppended(
                    () =>
                    {
                            drawingObject.KeyFrames[frameIndex] = keyFrame;
                            if (refreshView != null)
                                refreshView();
                    },
                () =>
                {
                    if(oldKeyFrame.HasValue)
                        drawingObject.KeyFrames[frameIndex] = oldKeyFrame.Value;
                    else
                        drawingObject.KeyFrames.Remove(frameIndex);
                    if (refreshView != null)
                        refreshView();
                },
                    "SetDrawingKeyFrame", forceAppend);
            return commandBuffer;
        }
    }
}
