/*
 * Extension methods on CommandBuffer that apply frame edits as DelegateCommands with apply and
 * undo actions: inserting and deleting frames, chroma-key changes and mask shape edits. Each
 * method captures, when it builds the command, the state that undo needs, such as the old
 * settings, the old points or the frame's index. Insert and delete refresh the thumbnails whose
 * indices shift. SetChromaKey and TransformPolygonMask look at the buffer's top command and, when
 * it targets the same frame or shape, wrap the new command in AppendBlock and EndBlock.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;

using DraviDor.ReactiveModel;
using System.Collections.Generic;
using System;

namespace DraviDor.Model
{
	public static class FrameCommands
	{
        /// <summary>
        /// Inserts the frame as an undoable command. On undo, if the frame is selected, selection
        /// moves to a neighbouring frame before it is removed. Thumbnails from the frame's index on
        /// are invalidated both ways, since the later frames shift.
        /// </summary>
        public static Frame AddFrame(this CommandBuffer commandBuffer, Frame frame, Project project, StopMotionTrack track, int insertIndex, ViewState viewState, ApplicationModel appModel)
        {
			commandBuffer.Apply(new DelegateCommand(
                applyAction: () =>
                {
					track.Frames.Insert(insertIndex, frame);

                    for (int i = insertIndex; i < track.Frames.Count; ++i)
                    {
                        appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                    }
                },
                undoAction: () =>
                {
					// When the removed frame is selected, selection moves to the next frame, or to
					// the previous one when it is last. Example: with 5 frames, undoing the insert
					// at index 4 turns desiredIndex 5 into 3.
					var selectedItem = viewState.SelectedTimelineItems.FirstOrDefault(x => x.Object == frame);
					if (selectedItem != null) {
						var index = track.Frames.IndexOf(frame);
						var desiredIndex = index + 1;
						if(desiredIndex >= track.Frames.Count)
							desiredIndex = track.Frames.Count - 2;
						// Count is checked first, so a lone frame, where desiredIndex is -1, is
						// never indexed; it or an already-selected neighbour just leads to
						// deselection.
						if(track.Frames.Count > 1 && !viewState.SelectedTimelineItems.Any(x => x.Object == track.Frames[desiredIndex]))
						{
							var neighbourItem = new SelectedTimelineObject(track, track.Frames[desiredIndex]);
							viewState.SelectedTimelineItems.ChangesIn.OnNext(new SetDelta(new[] { neighbourItem }, new[] { selectedItem }));
						}
						else
						{
							viewState.SelectedTimelineItems.ChangesIn.OnNext(SetDelta.SingleRemoved(selectedItem));
						}
					}
					track.Frames.Remove(frame);

                    for (int i = insertIndex; i < track.Frames.Count; ++i)
                    {
                        appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                    }
                }));
			return frame;
        }

        /// <summary>
        /// The same insert and remove as AddFrame, but undo does no selection handling and every
        /// thumbnail is refreshed; returns the buffer for chaining.
        /// </summary>
        public static CommandBuffer InsertExistingFrame(this CommandBuffer commandBuffer, Frame frame, StopMotionTrack track, int insertIndex, ApplicationModel appModel)
        {
            commandBuffer.Apply(new DelegateCommand(
                applyAction: () =>
                {
                    track.Frames.Insert(insertIndex, frame);

                    // Now that the frames have shifted, invalidate the thumbnails
                    for (int i = 0; i < track.Frames.Count; ++i)
                    {
                        appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                    }
                },
                undoAction: () =>
                {
                    track.Frames.Remove(frame);

                    // Now that the frames have shifted, invalidate the thumbnails
                    for (int i = 0; i < track.Frames.Count; ++i)
                    {
                        appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                    }
                }));
            return commandBuffer;
        }

		public static Frame AddFrame(this CommandBuffer commandBuffer, Frame frame, Project project, Clip clip, ViewState viewState, ApplicationModel appModel)
		{
			var track = GetFirstStopMotionTrack(clip);
			if (track != null)
			{
				// Appends at the end of the clip's first stop-motion track; returns null and
				// applies nothing when the clip has no such track.
				int insertIndex = track.Frames.Count;
				return AddFrame(commandBuffer, frame, project, track, insertIndex, viewState, appModel);
			}
			return null;
		}

        public static StopMotionTrack GetFirstStopMotionTrack(Clip clip)
        {
            foreach (var track in clip.Tracks)
            {
                if (track is StopMotionTrack)
                {
                    return (StopMotionTrack)track;
                }
            }

            return null;
        }

        public static CommandBuffer DeleteFrame(this CommandBuffer commandBuffer, ApplicationModel appModel, StopMotionTrack track, Frame frame)
        {
            // The index is read once, when the command is built, so undo reinserts the frame where
            // it was; a frame not in the track adds no command.
            int frameIndex = track.Frames.IndexOf(frame);

            if (frameIndex >= 0)
            {
                commandBuffer.Apply(new DelegateCommand(
                    applyAction: () =>
                    {
                        track.Frames.Remove(frame);

                        // Now that the frames have shifted, invalidate the thumbnails
                        for (int i = 0; i < track.Frames.Count; ++i)
                        {
                            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                        }
                    },
                    undoAction: () =>
                    {
                        track.Frames.Insert(frameIndex, frame);

                        // Now that the frames have shifted, invalidate the thumbnails
                        for (int i = 0; i < track.Frames.Count; ++i)
                        {
                            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, i);
                        }
                    }));
            }

            return commandBuffer;
        }

		/// <summary>
		/// Records the target frame and new settings so the next SetChromaKey call can compare
		/// against the top command.
		/// </summary>
		private class ChromaKeyCommand : DelegateCommand
		{
			public Frame Frame { get; set; }
			public ChromaKeySettings Settings { get; set; }

			public ChromaKeyCommand(Action applyAction, Action undoAction)
				: base(applyAction, undoAction)
			{
			}
		}

        public static CommandBuffer SetChromaKey(this CommandBuffer commandBuffer, Frame frame, ChromaKeySettings newSettings)
		{
			// Captured before apply runs, so undo restores the settings from before this change.
			var oldSettings = frame.ChromaKeySettings.Current;
			var command = new ChromaKeyCommand(
				applyAction: () =>
				{
					frame.ChromaKeySettings.Current = newSettings;
				},
				undoAction: () =>
				{
					frame.ChromaKeySettings.Current = oldSettings;
				});
			command.Frame = frame;
			command.Settings = newSettings;

			// Joins the top command's block only when it set this same frame and its tolerance or
			// smoothing differ from the new ones; otherwise this is a separate command.
			var back = commandBuffer.Peek() as ChromaKeyCommand;
			if (back != null && back.Frame == frame && (back.Settings.Tolerance != newSettings.Tolerance || back.Settings.Smoothing != newSettings.Smoothing))
			{
				commandBuffer.AppendBlock();
				commandBuffer.Apply(command);
				commandBuffer.EndBlock();
			}
			else
			{
				commandBuffer.Apply(command);
			}

			return commandBuffer;
		}

		public static CommandBuffer TransformPolygonMask(this CommandBuffer commandBuffer, PolygonMaskShape shape, Matrix transform)
		{
			// Points are copied before any transform so undo can restore them exactly.
			var oldPoints = shape.Points.ToList();

			bool block = false;
			// A top command tagged with this shape's hash code marks an earlier transform of the
			// same shape, so this one is appended to its block.
			if (commandBuffer.Peek() is DelegateCommand && ((DelegateCommand)commandBuffer.Peek()).HashTag == shape.GetHashCode())
			{
				commandBuffer.AppendBlock();
				block = true;
			}

			commandBuffer.Apply(
				new DelegateCommand(
					() =>
					{
						for (int i = 0; i < shape.Points.Count; ++i)
						{
							// Each point is replaced in place by its transformed value.
							shape.Points[i] = Point.Multiply(shape.Points[i], transform);
						}
					},
					() =>
					{
						shape.Points.Clear();
						shape.Points.AddRange(oldPoints);
					})
				{ HashTag = shape.GetHashCode() });

			if (block)
			{
				commandBuffer.EndBlock();
			}
			return commandBuffer;
		}

		public static CommandBuffer AddPolygonMask(this CommandBuffer commandBuffer, Frame frame, PolygonMaskShape shape, Action refreshView)
		{
			// refreshView is skipped on the first apply and runs on each redo, once an undo has
			// set hasUndone.
			bool hasUndone = false;
			commandBuffer.Apply(
				new DelegateCommand(
					() =>
					{
						frame.MaskShapes.Add(shape);
						if (hasUndone && refreshView != null)
						{
							refreshView();
						}
					},
					() =>
					{
						frame.MaskShapes.Remove(shape);
						if (refreshView != null)
						{
							refreshView();
						}
						hasUndone = true;
					}
					));
			return commandBuffer;
		}

		public static CommandBuffer DeleteMaskShape(this CommandBuffer commandBuffer, Frame frame, MaskShape shape, Action undoView)
		{
			// Undo adds the shape back at the end of MaskShapes, not at its old position, and then
			// calls undoView when one is given.
			commandBuffer.Apply(
				new DelegateCommand(
					() => frame.MaskShapes.Remove(shape),
					() => 
					{
						frame.MaskShapes.Add(shape);
						if (undoView != null)
						{
							undoView();
						}
					}));
			return commandBuffer;
		}
	}
}
