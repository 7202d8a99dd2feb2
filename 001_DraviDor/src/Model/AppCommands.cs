/*
 * Turns user actions into changes on the project model: capture device and format selection, mask
 * shapes on stop-motion frames, drawing objects and their groups on drawing tracks, rows of the
 * titles tables, chroma-key settings, and duplicating, reversing, capturing, importing and
 * deleting frames. Most edits go to the project's CommandBuffer as a pair of a do action and an
 * undo action, sometimes bracketed by BeginBlock and EndBlock, and the DrawingCommands,
 * FrameCommands and AudioCommands helpers receive that same buffer. Grouping, closing a path, and
 * the drawing-frame duplicate and reverse paths change the model directly, with no undo pair.
 * After touching a frame or object, the code asks ViewModelMessaging or the thumb renderer to
 * invalidate the affected thumbnails. The only shared state is the ApplicationModel given to the
 * constructor, through which the view state, drawing state, capture module and current project are
 * reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaCapture;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.IO;
using System.Drawing;
using System.Reactive.Disposables;
using System.Windows.Media.Effects;
using Relational2;
using System.Windows.Input;
using Ionic.Zip;

namespace DraviDor.Model
{
    /// <summary>
    /// Holds no state of its own beyond appModel; each command looks up the screen state, capture
    /// module and current project through it when it runs, rather than caching them.
    /// </summary>
    public class AppCommands
    {
        private ApplicationModel appModel;

        /// <summary>
        /// Read through ScreenState on every access, so whichever ViewState the screen state holds
        /// at call time is the one used.
        /// </summary>
        protected ViewState ViewState
        {
            get { return appModel.ScreenState.ViewState; }
        }

        public AppCommands(ApplicationModel appModel)
        {
            this.appModel = appModel;
        }

        public void SetCaptureStream(CaptureInput stream)
        {
            // Selects the device from the current list that equals the input's Stream; when
            // nothing matches, FirstOrDefault passes the element type's default value to
            // SetSelectedCaptureStream.
            appModel.CaptureModule.SetSelectedCaptureStream(appModel.CaptureModule.GetCurrentDevices().FirstOrDefault(
                x => x == stream.Stream));
        }

        public void SetCaptureStreamFormat(CaptureInputFormat? format)
        {
            var currentStream = appModel.CaptureModule.GetCurrentSelectedCaptureStream();
            // With no stream selected there are no supported formats to match against, so the call
            // does nothing.
            if (currentStream == null)
            {
                return;
            }

            // A format matches on width, height and compression alone; a null format never
            // matches, which is what clears the selection below.
            Func<StreamFormat, CaptureInputFormat?, bool> sameDimensions =
                (streamFormat, captureInputFormat) =>
                {
                    if (!captureInputFormat.HasValue)
                    {
                        return false;
                    }

                    return captureInputFormat.Value.Width == streamFormat.Width &&
                           captureInputFormat.Value.Height == streamFormat.Height &&
                           captureInputFormat.Value.Compression == streamFormat.Compression;
                };

            // The first supported format that matches is selected, and null is passed when nothing
            // matches. Example: for a 640x480 request, if the stream lists two 640x480 entries
            // with the requested compression, the one listed first wins.
            appModel.CaptureModule.SetSelectedStreamFormat(
                currentStream.SupportedFormats.Any(
                    x => sameDimensions(x, format))
                ? currentStream.SupportedFormats.First(
                    x => sameDimensions(x, format))
                : (StreamFormat?)null);
        }

        public void SetCameraProperty(DraviDor.Capture.CaptureDeviceProperty property, double value)
        {
            // The cast keeps the numeric value, so the two property enums must give matching
            // values to the same properties.
            appModel.CaptureModule.SetCameraProperty((MediaCapture.DeviceProperty)property, value);
        }

        public void SetCameraPropertyIsAuto(DraviDor.Capture.CaptureDeviceProperty property, bool isAuto)
        {
            appModel.CaptureModule.SetCameraPropertyIsAuto((MediaCapture.DeviceProperty)property, isAuto);
        }

        private void InvalidateMask(StopMotionTrack track, Frame frame)
        {
            // The thumbnail is addressed by the frame's position in track.Frames, so the frame
            // must be in this track for the right thumbnail to be redrawn.
            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, track.Frames.IndexOf(frame));
        }

        public void TransformMaskShape(MaskShape shape, Matrix matrix, StopMotionTrack track, Frame frame,
            Project project)
        {
            // A default Matrix is the identity, so appending matrix leaves inverse as a copy of
            // matrix, which is then inverted in place.
            Matrix inverse = new Matrix();
            inverse.Append(matrix);
            // Matrix.Invert throws InvalidOperationException on a singular matrix, so it is only
            // called when HasInverse is true.
            if (inverse.HasInverse)
            {
                inverse.Invert();
            }
            // Both the do and the undo action invalidate the frame's thumbnail, so the view
            // redraws whether the transform is applied, undone or redone.
            project.CommandBuffer.ApplyAppended(() =>
            {
                shape.Transform(matrix);
                InvalidateMask(track, frame);
            },
            () =>
            {
                shape.Transform(inverse);
                InvalidateMask(track, frame);
            }, "TransformMaskShape");
        }

        public void MoveMaskHandle(MaskShape shape, int handleIndex, Vector offset, StopMotionTrack track,
            Frame frame, Project project)
        {
            // Undo moves the same handle by the negated offset. Example: offset (5, -2) is undone
            // by (-5, 2).
            Vector inverse = -offset;
            project.CommandBuffer.ApplyAppended(() =>
            {
                shape.MoveHandle(handleIndex, offset);
                InvalidateMask(track, frame);
            },
            () =>
            {
                shape.MoveHandle(handleIndex, inverse);
                InvalidateMask(track, frame);
            }, "MoveMaskHandle"); 
        }

        public void AddMaskShape(Frame frame, MaskShape shape, StopMotionTrack track, Project project)
        {
            // The do action appends the shape to the frame's list. The undo checks Contains first,
            // so if the shape is no longer in the list, undo changes nothing and leaves the
            // thumbnail alone.
            project.CommandBuffer.Apply(() =>
            {
                frame.MaskShapes.Add(shape);
                InvalidateMask(track, frame);
            }, () =>
            {
                if (frame.MaskShapes.Contains(shape))
                {
                    frame.MaskShapes.Remove(shape);
                    InvalidateMask(track, frame);
                }
            });
        }

        public void AddPolygonMaskPoint(PolygonMaskShape shape, System.Windows.Point newPoint, StopMotionTrack track, Frame frame,
            Project project)
        {
            // Each point is its own do/undo pair, so a polygon built click by click can be undone
            // one point at a time.
            project.CommandBuffer.Apply(() =>
            {
                shape.Points.Add(newPoint);
                InvalidateMask(track, frame);
            }, () =>
            {
                // Undo removes the last point, which is the one added here only while undo steps
                // run in reverse order of the do steps.
                shape.Points.RemoveAt(shape.Points.Count - 1);
                InvalidateMask(track, frame);
            });
        }

        public void DeleteMaskShape(MaskShape shape, Frame frame, StopMotionTrack track, Project project)
        {
            project.CommandBuffer.Apply(() =>
            {
                // The remove and the invalidation happen only while the shape is still in the
                // list.
                if (frame.MaskShapes.Contains(shape))
                {
                    frame.MaskShapes.Remove(shape);
                    InvalidateMask(track, frame);
                }
            }, () =>
            {
                // Add puts the restored shape at the end of MaskShapes.
                frame.MaskShapes.Add(shape);
                InvalidateMask(track, frame);
            });
        }

        /// <summary>
        /// Edits track.Groups directly rather than through the command buffer. An empty selection
        /// returns at once, before the change notification is sent.
        /// </summary>
        public void GroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            if (objects.Count() == 0)
            {
                return;
            }

            // Group any root-level groups of objects
            var rootGroups = new HashSet<DrawingGroup>();
            var other = new List<DrawingObject>();
            foreach (var obj in objects)
            {
                // A null root group means the object is in no group; several selected objects from
                // the same root group add that group to the HashSet only once.
                var group = track.RootGroupOf(obj);
                if (group != null)
                {
                    rootGroups.Add(group);
                }
                else
                {
                    other.Add(obj);
                }
            }

            // Don't group a single existing group or a single ungrouped object by itself.
            if ((other.Count != 0 || rootGroups.Count != 1) && (other.Count != 1 || rootGroups.Count != 0))
            {
                // Examples of the condition above: two loose objects form a new group; one loose
                // object plus one existing group form a new group that holds the object and nests
                // the old group; two existing groups are nested under one new group.
                var newGroup = new DrawingGroup();
                newGroup.DrawingObjects.AddRange(other);
                newGroup.Groups.AddRange(rootGroups);

                // Remove old groups
                foreach (var group in rootGroups)
                {
                    // The old root groups are taken off the track so they survive only nested
                    // inside the new group.
                    track.Groups.Remove(group);
                }

                track.Groups.Add(newGroup);
            }

            // Sent whenever the selection was non-empty, including when no new group was made.
            appModel.ScreenState.DrawingState.DrawingGroupsChanged.OnNext(true);
        }

        /// <summary>
        /// Works one level at a time: each affected root group is removed and its nested groups
        /// become root groups.
        /// </summary>
        public void UngroupDrawingObjects(IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // Ungroup any root-level groups that contain one of our objects
            var rootGroups = new HashSet<DrawingGroup>();
            foreach (var obj in objects)
            {
                // Objects in no group are skipped, and a group reached through several selected
                // objects is handled once because of the HashSet.
                var group = track.RootGroupOf(obj);
                if (group != null)
                {
                    rootGroups.Add(group);
                }
            }

            // Only the nested groups are added back to the track; objects held directly by the
            // removed group are not added back anywhere.
            foreach (var group in rootGroups)
            {
                // Move things one level up
                track.Groups.AddRange(group.Groups);

                // Remove group
                track.Groups.Remove(group);
            }

            // Sent even when none of the objects belonged to a group.
            appModel.ScreenState.DrawingState.DrawingGroupsChanged.OnNext(true);
        }

        private IEnumerable<int> DrawingObjectFrames(DrawingObject obj, DrawingTrack track)
        {
            // Frames from StartFrame onwards, clipped at the track's end. Example: StartFrame 8,
            // FrameSpan int.MaxValue, track length 10 gives Range(8, 2), that is frames 8 and 9.
            // StartFrame must not exceed Length.Current, since a negative count makes
            // Enumerable.Range throw.
            return Enumerable.Range(obj.StartFrame, Math.Min(obj.FrameSpan, track.Length.Current - obj.StartFrame));
        }

        private void InvalidateDrawingObject(DrawingTrack track, DrawingObject obj)
        {
            foreach (var frame in DrawingObjectFrames(obj, track))
            {
                // One invalidation per frame the object shows on, since a multi-frame object
                // appears in each of those thumbnails.
                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, frame);
            }
        }

        public void DrawingBringToFront(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // OrderBy reads every index when enumeration starts, before any move, so the keys
            // reflect the stacking order at the time of the call.
            var ordered = objects
                .OrderBy(x => track.Objects.IndexOf(x));
            // The deletes and re-adds for the whole selection are bracketed by one
            // BeginBlock/EndBlock pair.
            project.CommandBuffer.BeginBlock();
            foreach (var item in ordered)
            {
                // Each callback captures its own copy of the loop item, so every invalidation
                // refers to the object from that iteration.
                var itemCopy = item;
                // Deleting and then adding the object again takes it out of its current slot; the
                // items are handled lowest index first, so they are re-added in their present
                // relative order.
                DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, item,
                    () => { InvalidateDrawingObject(track, itemCopy); });
                DrawingCommands.AddDrawingObject(project.CommandBuffer, item, track,
                               () => { InvalidateDrawingObject(track, itemCopy); });
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingBringForward(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // ToDictionary is keyed by current index and built eagerly, before anything moves. A
            // selection with the same object twice would give duplicate keys and make ToDictionary
            // throw. Reverse yields the highest index first.
            var ordered = objects.ToDictionary(
                x => track.Objects.IndexOf(x))
                .OrderBy(x => x.Key)
                .Reverse();
            project.CommandBuffer.BeginBlock();
            // top is the highest slot still free. A selected object already at top cannot rise,
            // and lowering top stops the next selected object from jumping over it.
            int top = track.Objects.Count - 1;
            foreach (var item in ordered)
            {
                // Example with five objects (0 to 4) and indices 4 and 2 selected: 4 is not below
                // top 4, so top becomes 3; 2 is below 3, so it moves to 3. With indices 3 and 1
                // selected, 3 moves to 4 and 1 moves to 2.
                if (item.Key < top)
                {
                    var itemCopy = item.Value;
                    DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, item.Value,
                        () => { InvalidateDrawingObject(track, itemCopy); });
                    // After the delete the later objects shift down one, so inserting at Key + 1
                    // places the object just above its former neighbour. Example: [A,B,C,D,E] with
                    // C removed is [A,B,D,E]; inserting at 3 gives [A,B,D,C,E].
                    DrawingCommands.InsertDrawingObject(project.CommandBuffer, item.Value, item.Key + 1, track,
                                  () => { InvalidateDrawingObject(track, itemCopy); });
                }
                else
                {
                    top--;
                }
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingSendBackward(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // Ascending index order, the mirror of DrawingBringForward, with the dictionary built
            // before anything moves.
            var ordered = objects.ToDictionary(
                x => track.Objects.IndexOf(x))
                .OrderBy(x => x.Key);
            project.CommandBuffer.BeginBlock();
            // bottom is the lowest slot still free; objects already packed at the bottom stay put
            // and push bottom up. Example: [A,B,C,D,E] with indices 0 and 3 selected: A stays and
            // bottom becomes 1; D (index 3) is above 1, so it is removed and inserted at 2, giving
            // [A,B,D,C,E].
            int bottom = 0;
            foreach (var item in ordered)
            {
                if (item.Key > bottom)
                {
                    var itemCopy = item.Value;
                    DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, item.Value,
                        () => { InvalidateDrawingObject(track, itemCopy); });
                    DrawingCommands.InsertDrawingObject(project.CommandBuffer, item.Value, item.Key - 1, track,
                                  () => { InvalidateDrawingObject(track, itemCopy); });
                }
                else
                {
                    bottom++;
                }
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingSendToBack(Project project, IEnumerable<DrawingObject> objects, DrawingTrack track)
        {
            // Keys are read before any move, as in DrawingBringToFront.
            var ordered = objects.OrderBy(
                x => track.Objects.IndexOf(x));
            project.CommandBuffer.BeginBlock();
            // Each moved object goes to slot bottom and bottom then grows, so the selection ends
            // up in slots 0 to n-1 in its old relative order. Example: [A,B,C,D,E] with C and E
            // selected gives [C,A,B,D,E], then [C,E,A,B,D].
            int bottom = 0;
            foreach (var item in ordered)
            {
                var itemCopy = item;
                DrawingCommands.DeleteDrawingObject(project.CommandBuffer, track, item,
                    () => { InvalidateDrawingObject(track, itemCopy); });
                DrawingCommands.InsertDrawingObject(project.CommandBuffer, item, bottom, track,
                       () => { InvalidateDrawingObject(track, itemCopy); });
                bottom++;
            }
            project.CommandBuffer.EndBlock();
        }

        public void DrawingStartTween(Project project, IEnumerable<DrawingObject> objects, int frame, DrawingTrack track)
        {
            // ToList runs the eligibility check on every object before any span changes. Each
            // object gets a span of int.MaxValue, which DrawingObjectFrames and InvalidateToEnd
            // clip to the track's end. Each object is its own command; they are not bracketed as a
            // block.
            objects.Where(x => AppQueries.ObjectCanStartTween(x, frame)).ToList()
                .ForEach(x =>
                {
                        // The user can always press the button again to shorten it before creating a new keyframe.
                        SetFrameSpan(project, x, int.MaxValue, track);
                });
        }

        public void DrawingEndTween(Project project, IEnumerable<DrawingObject> objects, int frame, DrawingTrack track)
        {
            // Sets each object's span so its last shown frame is frame. Example: StartFrame 4 and
            // frame 9 give span 9 - 4 + 1 = 6, frames 4 to 9. Objects whose span already ends
            // there are skipped.
            objects.Where(x => x.StartFrame + x.FrameSpan != frame + 1).ToList()
                .ForEach(x =>
                {
                    SetFrameSpan(project, x, frame - x.StartFrame + 1, track);
                });
        }

        private void SetFrameSpan(Project project, DrawingObject drawingObject, int frameSpan, DrawingTrack track)
        {
            // The old span is captured before the command is built, so undo restores the value
            // from before this call.
            var oldFrameSpan = drawingObject.FrameSpan;
            project.CommandBuffer.Apply(
                () =>
                {
                    drawingObject.FrameSpan = frameSpan;
                    // A change of span alters every frame from StartFrame to the end of the track,
                    // so all of those thumbnails are invalidated, not just the object's new range.
                    InvalidateToEnd(track, drawingObject.StartFrame);
                },
                () =>
                {
                    drawingObject.FrameSpan = oldFrameSpan;
                    InvalidateToEnd(track, drawingObject.StartFrame);
                    });
        }

        private void InvalidateToEnd(DrawingTrack track, int start)
        {
            // Example: start 3 on a track of length 10 gives Range(3, 7), frames 3 to 9.
            Enumerable.Range(start, track.Length.Current - start).ForEach(x =>
                {
                    appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, x);
                });
        }

        private void ModifyDrawingObjects(Project project, IEnumerable<DrawingObject> objects,
                                          Action<DrawingObject> apply, Action<DrawingObject> undo, DrawingTrack track)
        {
            // objects is enumerated again each time the do or undo runs, so a lazy sequence is
            // re-evaluated then. Every object is changed before any invalidation starts.
            project.CommandBuffer.Apply(() =>
            {
                objects.ForEach(apply);
                objects.ForEach(obj => { InvalidateDrawingObject(track, obj); });
            },
            () =>
            {
                objects.ForEach(undo);
                objects.ForEach(obj => { InvalidateDrawingObject(track, obj); });
            });
        }

        public void DrawingSetHasLine(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects,
                                      bool hasLine)
        {
            // Hack - gets the first value in the selection and reports it as the value before
            // the change is made.
            if (objects.Any())
            {
                var old = objects.First().HasLine.Current;

                ModifyDrawingObjects(project, objects, obj => obj.HasLine.Current = hasLine,
                    obj => obj.HasLine.Current = old, track);
            }
        }

        public void DrawingSetFillType(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects,
                                       FillType fillType)
        {
            // Hack - gets the first value in the selection and reports it as the value before
            // the change is made.
            if (objects.Any())
            {
                var old = objects.First().FillType.Current;

                ModifyDrawingObjects(project, objects, obj => obj.FillType.Current = fillType,
                    obj => obj.FillType.Current = old, track);
            }
        }

        public void DrawingSetFillColor(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects,
                                        System.Windows.Media.Color fillColor)
        {
            // Hack - gets the first value in the selection and reports it as the value before
            // the change is made.
            if (objects.Any())
            {
                var old = objects.First().FillColor.Current;

                ModifyDrawingObjects(project, objects, obj => obj.FillColor.Current = fillColor,
                    obj => obj.FillColor.Current = old, track);
            }
        }

        public void DrawingSetLineColor(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects,
                                        System.Windows.Media.Color lineColor)
        {
            // Hack - gets the first value in the selection and reports it as the value before
            // the change is made.
            if (objects.Any())
            {
                var old = objects.First().LineColor.Current;

                ModifyDrawingObjects(project, objects, obj => obj.LineColor.Current = lineColor,
                    obj => obj.LineColor.Current = old, track);
            }
        }

        public void DrawingSetLineWidth(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects,
                                        double lineWidth)
        {
            // Hack - gets the first value in the selection and reports it as the value before
            // the change is made.
            if (objects.Any())
            {
                var old = objects.First().LineWidth.Current;

                ModifyDrawingObjects(project, objects, obj => obj.LineWidth.Current = lineWidth,
                    obj => obj.LineWidth.Current = old, track);
            }
        }

        public void DrawingSetFillImage(Project project, DrawingTrack track, IEnumerable<DrawingObject> objects,
                                        string imagePath)
        {
            // Hack - gets the first value in the selection and reports it as the value before
            // the change is made.
            if (objects.Any())
            {
                // The image is imported once, outside the do/undo pair, so redo reuses the same
                // resource and undo does not remove the import.
                var imageResource = project.ImportDrawingImage(imagePath);
                var old = objects.First().ImageResource.Current;

                ModifyDrawingObjects(project, objects, obj => obj.ImageResource.Current = imageResource,
                    obj => obj.ImageResource.Current = old, track);
            }
        }

        public void DrawingTextSetFontFamily(Project project, DrawingTrack track, IEnumerable<TextObject> objects,
                                             string fontFamily)
        {
            // Hack - gets the first value in the selection and reports it as the value before
            // the change is made.
            if (objects.Any())
            {
                var old = objects.First().FontFamily.Current;

                // ModifyDrawingObjects takes DrawingObject actions, so the text objects (passed in
                // through IEnumerable covariance) are cast back to TextObject inside each action.
                ModifyDrawingObjects(project, objects, obj => ((TextObject)obj).FontFamily.Current = fontFamily,
                    obj => ((TextObject)obj).FontFamily.Current = old, track);
            }
        }

        public void DrawingSetText(TextObject obj, string newText, DrawingTrack track, Project project)
        {
            var oldText = obj.Text;

            // The trailing true is passed through to ApplyAppended. The invalidation runs once
            // after this call and not inside the do or undo actions.
            project.CommandBuffer.ApplyAppended(() => { obj.Text = newText; },
                () => { obj.Text = oldText; }, "DRAWING_SET_TEXT", true);
            InvalidateDrawingObject(track, obj);
        }

        public void AddDrawingObject(Project project, DrawingObject obj, DrawingTrack track, int frame)
        {
            // StartFrame is set outside the undo pair, before the object is handed to the add
            // command.
            obj.StartFrame = frame;
            DrawingCommands.AddDrawingObject(project.CommandBuffer, obj, track,
                               () => { InvalidateDrawingObject(track, obj); });
        }

        public void AddTextObjectAt(Project project, TextObject obj, DrawingTrack track, int frame, System.Windows.Point position)
        {
            double handleScale = 0.14;
            // Scale is applied first and Translate second, so the click position itself is not
            // scaled. Example: with position (100, 50), a local point (10, 0) maps to (1.4, 0) and
            // then (101.4, 50).
            Matrix matrix = new Matrix();
            matrix.Scale(handleScale, handleScale); // Size it appropriately to the title canvas
            matrix.Translate(position.X, position.Y); // Move it so that its origin is where we clicked
            // The keyframe is set with forceAppend true before the object is added to the track.
            DrawingSetTransform(project, obj, frame, matrix, track, true);

            AddDrawingObject(project, obj, track, frame);
        }

        public void AddPathSegment(PathObject obj, System.Windows.Point endPoint, DrawingTrack track, Project project, bool appendToBuffer)
        {
            // Undo removes the last segment, which is the one added here only while undo steps run
            // in reverse order.
            project.CommandBuffer.ApplyAppended(() => { obj.Segments.Add(new LinePathSegment() { EndPoint = endPoint }); },
                () => { obj.Segments.RemoveAt(obj.Segments.Count - 1); }, "ADD_PATH_SEGMENT", true);
            InvalidateDrawingObject(track, obj);
        }

        public void DrawingClosePath(PathObject obj, DrawingTrack track)
        {
            // Closing adds a final line segment back to StartPoint and marks the path closed; the
            // change is made directly, with no undo pair.
            obj.Segments.Add(new LinePathSegment() { EndPoint = obj.StartPoint });
            obj.IsClosed = true;
            InvalidateDrawingObject(track, obj);
        }

        public void SetTemplateValues(Project project, DrawingObject obj)
        {
            // Text objects copy their font family from TemplateTextObject and then use it as the
            // template for the line and fill values too; other objects use TemplateObject.
            DrawingObject templateObj = ViewState.TemplateObject;
            if (obj is TextObject)
            {
                ((TextObject)obj).FontFamily.Current = ViewState.TemplateTextObject.FontFamily.Current;
                templateObj = ViewState.TemplateTextObject;
            }

            obj.HasLine.Current = templateObj.HasLine.Current;
            obj.LineWidth.Current = templateObj.LineWidth.Current;
            obj.LineColor.Current = templateObj.LineColor.Current;
            obj.FillType.Current = templateObj.FillType.Current;
            obj.FillColor.Current = templateObj.FillColor.Current;
            // The image resource is copied only for image fills; otherwise obj keeps whatever
            // ImageResource it already had.
            if (templateObj.FillType.Current == FillType.Image)
            {
                obj.ImageResource.Current = templateObj.ImageResource.Current;   
            }
        }

        public void TransformDrawingObjects(Project project, IEnumerable<DrawingObject> objects, int frame,
                                            Matrix matrix, DrawingTrack track)
        {
            foreach (var obj in objects)
            {
                // The object's matrix at this frame is the starting point, and Append multiplies
                // matrix after it, so matrix acts in canvas space after the object's own
                // transform. Example: an existing translation (10, 0) followed by a scale of 2
                // puts the local origin at (20, 0).
                var newMatrix = obj.GetKeyFrame(frame).GetMatrix();
                newMatrix.Append(matrix);
                var newKeyFrame = new DrawingKeyFrame(newMatrix);
                var objCopy = obj; // Not sure if this is necessary.

                // Each object gets its own keyframe command at this frame, with forceAppend false.
                DrawingCommands.SetDrawingKeyframe(project.CommandBuffer, obj, newKeyFrame, frame,
                    () => { InvalidateDrawingObject(track, objCopy); }, false);
            }
        }

        public void DrawingSetTransform(Project project, DrawingObject obj, int frame, Matrix matrix, DrawingTrack track,
                                        bool forceAppend)
        {
            // Unlike TransformDrawingObjects, the given matrix replaces the keyframe outright and
            // is not combined with the current one.
            var keyFrame = new DrawingKeyFrame(matrix);
            DrawingCommands.SetDrawingKeyframe(project.CommandBuffer, obj, keyFrame, frame,
                    () => { InvalidateDrawingObject(track, obj); }, forceAppend);
        }

        private static IEnumerable<Tuple<int, DrawingObject>> NumberHandles(IEnumerable<DrawingObject> objects)
        {
            // Yields running totals, each the exclusive upper bound of that object's global handle
            // numbers. Example: objects with 4, 3 and 5 handles yield (4, A), (7, B), (12, C).
            int sum = 0;
            foreach (var obj in objects)
            {
                sum += obj.Handles().Count;
                yield return Tuple.Create(sum, obj);
            }
        }

        public void MoveDrawingVertexHandle(Project project, IEnumerable<DrawingObject> objects, int frame, int handle,
                                            Vector offset, DrawingTrack track)
        {
            var handles = NumberHandles(objects);
            // Picks the first object whose running total is above the global handle number.
            // Example: handle 5 is below 7, so it belongs to B; a handle of 12 or more matches
            // nothing and the call does nothing.
            var item = handles.FirstOrDefault(x => handle < x.Item1);
            if (item != null)
            {
                // Sum of number of handles in all objects before this one.
                int offsetHandles = objects.TakeWhile(x => x != item.Item2).Select(x => x.Handles().Count).Sum();
                // Converts the global number to B's local index: the example's handle 5 minus A's
                // 4 handles gives index 1.
                int handleIndex = handle - offsetHandles;
                var m = item.Item2.GetKeyFrame(frame).GetMatrix();
                // The inverse of the object's matrix maps the screen offset into the object's own
                // coordinates. Vector.Multiply ignores translation, and Invert throws
                // InvalidOperationException if the matrix is singular.
                m.Invert();
                var handleMovement = Vector.Multiply(offset, m);

                project.CommandBuffer.ApplyAppended(() =>
                {
                    item.Item2.MoveHandle(handleIndex, handleMovement);
                },
                () =>
                {
                    // Undo moves the same handle by the negated local movement.
                    item.Item2.MoveHandle(handleIndex, -handleMovement);
                }, "MOVEDRAWINGVERTEXHANDLE");
                InvalidateDrawingObject(track, item.Item2);
            }
        }

        private static DrawingTrack TrackForObject(Clip clip, DrawingObject obj)
        {
            // The object must be on a DrawingTrack in this clip, since First throws
            // InvalidOperationException when none contains it.
            return clip.Tracks.OfType<DrawingTrack>().First(track => track.Objects.Contains(obj));
        }

        public void DeleteSelectedDrawingObjects(Clip clip, Project project)
        {
            // The block is opened and closed even when nothing is selected.
            project.CommandBuffer.BeginBlock();
            DrawingState drawingState = appModel.ScreenState.DrawingState;
            if (drawingState.SelectedDrawingObjects.Current.Any())
            {
                drawingState.SelectedDrawingObjects.Current.ForEach(x =>
                {
                    // The owning track is found when the command is built, so both actions act on
                    // the same track.
                    var track = TrackForObject(clip, x);
                    project.CommandBuffer.Apply(() =>
                    {
                        // The affected frames are worked out from the object's StartFrame and
                        // FrameSpan and the track length, which do not depend on the object being
                        // in the list, so they can be computed after the remove.
                        track.Objects.Remove(x);
                        foreach (var frame in DrawingObjectFrames(x, track))
                        {
                            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, frame);
                        }
                    },
                    () =>
                    {
                        // Add puts the restored object at the end of track.Objects.
                        track.Objects.Add(x);
                        foreach (var frame in DrawingObjectFrames(x, track))
                        {
                            appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, frame);
                        }
                    });
                });

                // Clearing the selection and switching to the Select tool happen outside the undo
                // pair.
                drawingState.SelectedDrawingObjects.Current = Enumerable.Empty<DrawingObject>();
                drawingState.ChangeDrawingEditTool.OnNext(DrawingMode.Select);
            }

            project.CommandBuffer.EndBlock();
        }

        private void ApplyRelationChange(Table table, int id, string field, object newValue, string tag)
        {
            // Without a current project there is no command buffer, so nothing happens.
            if (appModel.ScreenState.CurrentProject != null)
            {
                var project = appModel.ScreenState.CurrentProject;
                // The old value is read from the first row with this id before the change, so undo
                // restores it; First throws if no row has the id.
                object oldValue = table.Where(x => x.id == id).Tuples.First().Get(field);

                project.CommandBuffer.ApplyAppended(() =>
                {
                    // Updates only the named column of the rows matching the id, and undo writes
                    // the saved value back the same way.
                    table.Update(x => x.id == id, RTuple.MakeSingle(field, newValue));
                },
                () =>
                {
                    table.Update(x => x.id == id, RTuple.MakeSingle(field, oldValue));
                }, tag);
            }
        }
        public void SetScrollUpTitlesText(MyTitlesTrack track, int id, string text)
        {
            // Every setter below passes the column name and a tag to ApplyRelationChange; the name
            // must match a column of the chosen table, since it is used for both Get and
            // MakeSingle.
            ApplyRelationChange(track.ScrollUpTable, id, "text", text, "SetScrollUpTitlesText");
        }
        public void SetScrollUpTitlesTextColor(MyTitlesTrack track, int id, System.Windows.Media.Color newColor)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "textColor", newColor, "SetScrollUpTitlesTextColor");
        }
        public void SetScrollUpTitlesLinesPerSecond(MyTitlesTrack track, int id, double linesPerSecond)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "linesPerSecond", linesPerSecond, "SetScrollUpTitlesLinesPerSecond");
        }
        public void SetScrollUpTitlesLinesPerScreen(MyTitlesTrack track, int id, double linesPerScreen)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "linesPerScreen", linesPerScreen, "SetScrollUpTitlesLinesPerScreen");
        }
        public void SetScrollUpTitlesFontFamily(MyTitlesTrack track, int id, string fontFamily)
        {
            ApplyRelationChange(track.ScrollUpTable, id, "fontFamily", fontFamily, "SetScrollUpTitlesFontFamily");
        }
        public void SetCenteredTitlesText(MyTitlesTrack track, int id, string text)
        {
            ApplyRelationChange(track.CenteredTable, id, "text", text, "SetCenteredTitlesText");
        }
        public void SetCenteredTitlesTextColor(MyTitlesTrack track, int id, System.Windows.Media.Color newColor)
        {
            ApplyRelationChange(track.CenteredTable, id, "textColor", newColor, "SetCenteredTitlesTextColor");
        }
        public void SetCenteredTitlesDuration(MyTitlesTrack track, int id, TimeSpan duration)
        {
            ApplyRelationChange(track.CenteredTable, id, "duration", duration, "SetCenteredTitlesDuration");
        }
        public void SetCenteredTitlesFontHeight(MyTitlesTrack track, int id, double fontHeight)
        {
            ApplyRelationChange(track.CenteredTable, id, "fontHeight", fontHeight, "SetCenteredTitlesFontHeight");
        }
        public void SetCenteredTitlesFontFamily(MyTitlesTrack track, int id, string fontFamily)
        {
            ApplyRelationChange(track.CenteredTable, id, "fontFamily", fontFamily, "SetCenteredTitlesFontFamily");
        }
        public void SetSubtitlesText(MyTitlesTrack track, int id, string text)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "text", text, "SetSubtitlesText");
        }
        public void SetSubtitlesTextColor(MyTitlesTrack track, int id, System.Windows.Media.Color newColor)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "textColor", newColor, "SetSubtitlesTextColor");
        }
        public void SetSubtitlesDuration(MyTitlesTrack track, int id, TimeSpan duration)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "duration", duration, "SetSubtitlesDuration");
        }
        public void SetSubtitlesFontHeight(MyTitlesTrack track, int id, double fontHeight)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "fontHeight", fontHeight, "SetSubtitlesFontHeight");
        }
        public void SetSubtitlesFontFamily(MyTitlesTrack track, int id, string fontFamily)
        {
            ApplyRelationChange(track.SubtitlesTable, id, "fontFamily", fontFamily, "SetSubtitlesFontFamily");
        }

        /// Utilities for modifying frames
        private void ChromaKeyTransform(Project project, StopMotionTrack track, IEnumerable<Frame> frames,
            Func<ChromaKeySettings, ChromaKeySettings> transform)
        {
            // The transform maps each frame's current settings to new ones, so each frame keeps
            // the fields the caller leaves alone. Each frame's change is its own SetChromaKey call
            // inside one block, and thumbnails are invalidated only after the block is closed.
            project.CommandBuffer.BeginBlock();
            foreach (var frame in frames)
            {
                FrameCommands.SetChromaKey(project.CommandBuffer, frame,
                    transform(frame.ChromaKeySettings.Current));
            }
            project.CommandBuffer.EndBlock();
            frames.ForEach(x =>
            {
                // Each thumbnail is found by the frame's position in the track, and frames is
                // enumerated a second time here.
                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, track.Frames.IndexOf(x));
            });
        }

        public void SetFrameChromaKeyTolerance(Project project, StopMotionTrack track, IEnumerable<Frame> frames,
                                      double tolerance)
        {
            ChromaKeyTransform(project, track, frames, x =>
                {
                    // A new settings value is built that copies the frame's own color, enabled
                    // flag and smoothing and replaces only the tolerance, so frames with different
                    // colors keep them.
                    return new ChromaKeySettings()
                    {
                        Color = x.Color,
                        Enabled = x.Enabled,
                        Tolerance = tolerance,
                        Smoothing = x.Smoothing
                    };
                });
        }

        public void SetFrameChromaKeyEnabled(Project project, StopMotionTrack track, IEnumerable<Frame> frames,
                                             bool enabled)
        {
            ChromaKeyTransform(project, track, frames, x =>
            {
                // Only Enabled changes; the other three fields come from the frame.
                return new ChromaKeySettings()
                {
                    Color = x.Color,
                    Enabled = enabled,
                    Tolerance = x.Tolerance,
                    Smoothing = x.Smoothing
                };
            });
        }

        public void SetFrameChromaKeySmoothing(Project project, StopMotionTrack track, IEnumerable<Frame> frames,
                                               double smoothing)
        {
            ChromaKeyTransform(project, track, frames, x =>
            {
                // Only Smoothing changes; the other three fields come from the frame.
                return new ChromaKeySettings()
                {
                    Color = x.Color,
                    Enabled = x.Enabled,
                    Tolerance = x.Tolerance,
                    Smoothing = smoothing
                };
            });
        }

        public void SetFrameChromaKeyColor(Project project, StopMotionTrack track, IEnumerable<Frame> frames,
                                           System.Windows.Media.Color color)
        {
            ChromaKeyTransform(project, track, frames, x =>
            {
                // Only Color changes; the other three fields come from the frame.
                return new ChromaKeySettings()
                {
                    Color = color,
                    Enabled = x.Enabled,
                    Tolerance = x.Tolerance,
                    Smoothing = x.Smoothing
                };
            });
        }

        public void DuplicateSelectedFramesAfterSelection(Project project, Clip clip)
        {
            DuplicateSelectedFrames(project, clip, DuplicateAfterSelection);
        }

        public void DuplicateSelectedFramesAtEnd(Project project, Clip clip)
        {
            DuplicateSelectedFrames(project, clip, DuplicateAtEnd);
        }

        public void DuplicateSelectedFramesAfterEach(Project project, Clip clip)
        {
            DuplicateSelectedFrames(project, clip, DuplicateAfterEach);
        }

        /// <summary>
        /// Each function maps the ascending selected indices to (source, target) pairs for the
        /// duplicates. Here all copies go in a row after the highest selected index. Example: [2,
        /// 5, 6] gives (2, 7), (5, 8), (6, 9).
        /// </summary>
        private IEnumerable<Tuple<int, int>> DuplicateAfterSelection(IEnumerable<int> sortedSelection, int numFrames)
        {
            int frame = sortedSelection.Max() + 1;
            foreach (var f in sortedSelection)
            {
                yield return new Tuple<int, int>(f, frame);
                frame++;
            }
        }

        /// <summary>
        /// Each copy goes right after its source, and each earlier insert shifts later frames by
        /// one. Example: [2, 5, 6] gives (2, 3), (6, 7), (8, 9), since frame 5 has moved to 6 and
        /// frame 6 to 8 by the time they are copied.
        /// </summary>
        private IEnumerable<Tuple<int, int>> DuplicateAfterEach(IEnumerable<int> sortedSelection, int numFrames)
        {
            int toAdd = 0;
            foreach (var f in sortedSelection)
            {
                yield return new Tuple<int, int>(f + toAdd, f + toAdd + 1);
                toAdd++;
            }
        }

        /// <summary>
        /// Copies go after the last frame. Example: numFrames 10 and [2, 5] give (2, 10), (5, 11).
        /// </summary>
        private IEnumerable<Tuple<int, int>> DuplicateAtEnd(IEnumerable<int> sortedSelection, int numFrames)
        {
            // numFrames arrives as a value, so enumerating this iterator again after the track has
            // grown still yields the same pairs.
            int frame = numFrames;
            foreach (var f in sortedSelection)
            {
                yield return new Tuple<int, int>(f, frame);
                frame++;
            }
        }

        private void DuplicateSelectedFrames(Project project, Clip clip, Func<IEnumerable<int>, int, IEnumerable<Tuple<int, int>>> duplicateFunc)
        {
            // An empty selection is a no-op; otherwise the selection is split per track.
            if (ViewState.SelectedTimelineItems.Count <= 0)
            {
                return;
            }

            foreach (var group in ViewState.SelectedTimelineItems.GroupBy(x => x.Track))
            {
                if (group.Key is StopMotionTrack)
                {
                    // Only stop-motion and drawing tracks are handled; selected items on other
                    // kinds of track are left alone.
                    DuplicateFramesInTrack(project, clip, group.Select(x => x.Object).OfType<Frame>(), (StopMotionTrack)group.Key, duplicateFunc);
                }
                else if (group.Key is DrawingTrack)
                {
                    DuplicateDrawingFrames(project, clip, group.Select(x => x.Object).OfType<DrawingFrame>(), (DrawingTrack)group.Key, duplicateFunc);
                }
            }
        }

        private void DuplicateDrawingFrames(Project project, Clip clip, IEnumerable<DrawingFrame> frames, DrawingTrack track, Func<IEnumerable<int>, int, IEnumerable<Tuple<int, int>>> duplicateFunc)
        {
            // Sort frames so that operation has consistent result even if selection has arbitrary order
            var sortedFrames = frames.Select(x => x.Index).OrderBy(x => x).ToList();

            // duplicated is a lazy iterator and is enumerated four times here (the loop, Min,
            // Select and Max). Each pass yields the same pairs, because the iterator reads only
            // the sorted list and the length captured at this call.
            var duplicated = duplicateFunc(sortedFrames, track.Length.Current);
            foreach (var tuple in duplicated)
            {
                // ToList in DuplicateObjects copies the source frame's objects before the gap
                // shifts anything, and the copies are added after the gap so they are not shifted
                // themselves.
                var objects = DuplicateObjects(track, tuple.Item1, tuple.Item2);
                // Each gap lengthens the track by one and moves later objects, so the pairs from
                // the duplicate function already allow for it. The changes go straight to the
                // track, with no undo pair.
                DrawingMakeGap(track, tuple.Item2);
                foreach (var obj in objects)
                {
                    track.Objects.Add(obj);
                }
            }

            // Every frame from the first new one onwards may have shifted, so all of them are
            // redrawn.
            int min = duplicated.Min(x => x.Item2);

            // Invalidate everything from min to track.Length.Current
            Enumerable.Range(min, track.Length.Current - min).ForEach(x =>
            {
                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, x);
            });

            // The new selection refers to the target frame numbers of the copies.
            var newFrames = duplicated.Select(x => new SelectedTimelineObject(track, new DrawingFrame(track, x.Item2)));
            ViewState.SelectedTimelineItems.ChangesIn.OnNext(new ReactiveModel.SetDelta(newFrames, ViewState.SelectedTimelineItems));

            int lastFrame = duplicated.Max(x => x.Item2);
            // The playhead goes to the end of the last copy. Example: a last target of 9 gives the
            // duration of 10 frames.
            clip.ThumbPosition.Current = clip.DurationOfFrames(lastFrame + 1);
        }

        /// <summary>
        /// To be called when a new frame has been added directly before a frame containing a key frame. The
        /// keyframes of obj are gap'd, so that the new frame gets no keyframe, and the following frame will still
        /// show this object.
        /// </summary>
        private void DrawingMakeKeyFrameGap(DrawingObject obj, int gapFrame)
        {
            // The keyframes are copied out before Clear, so the shifted keys can be re-added
            // without colliding. Example: keys {3, 5, 8} with gap 5 become {3, 6, 9}.
            var newKeyFrames = obj.KeyFrames.ToDictionary(x => x.Key, x => x.Value);
            obj.KeyFrames.Clear();

            foreach (var keyFrame in newKeyFrames)
            {
                int index = keyFrame.Key >= gapFrame ? keyFrame.Key + 1 : keyFrame.Key;
                obj.KeyFrames.Add(index, keyFrame.Value);
            }
        }

        private void DrawingMakeGap(DrawingTrack track, int gapFrame)
        {
            // Objects starting at or after the gap move one frame later, together with their
            // keyframes.
            foreach (var item in track.Objects.Where(x => x.StartFrame >= gapFrame).ToList())
            {
                item.StartFrame += 1;

                DrawingMakeKeyFrameGap(item, gapFrame);
            }

            // These are objects that start before the gap and reach at least frame gapFrame - 1.
            // ToList is needed because the loop adds to track.Objects.
            foreach (var item in track.Objects.Where(x => x.StartFrame < gapFrame && x.FrameSpan >= gapFrame - x.StartFrame).ToList())
            {
                // Object is spilling into this frame
                if (item.StartFrame + item.FrameSpan == gapFrame || gapFrame == track.Length.Current)
                {
                    // It's the last frame of the clip or we're at the end - add it now so that we show
                    // the object up to and including this frame.
                    item.FrameSpan = gapFrame - item.StartFrame;
                }
                else
                {
                    // We're inserting a frame beyond the end of the object - split the object so that
                    // the object on the previous frame has a timespan that extends beyond this frame.
                    var newObj = item.Copy();
                    // Example: StartFrame 2 and gap 5 leave the original on frames 2 to 4; the
                    // copy starts at 6, so the new frame 5 is empty of this object.
                    newObj.StartFrame = gapFrame + 1;
                    DrawingMakeKeyFrameGap(newObj, gapFrame);
                    track.Objects.Add(newObj);
                    item.FrameSpan = gapFrame - item.StartFrame;
                }
            }

            // The track grows by one frame per gap.
            track.Length.Current++;
        }

        private IEnumerable<DrawingObject> DuplicateObjects(DrawingTrack track, int sourceFrame, int targetFrame)
        {
            // Each visible object becomes a still: a copy with a single keyframe at the target,
            // taken from the source's state at the source frame, and a span of 1. ToList forces
            // the copies now, before the caller shifts the originals.
            return track.Objects
                .Where(x => x.ShowOnFrame(sourceFrame))
                .Select(x =>
                    {
                        var newObject = x.Copy();
                        var keyFrame = x.GetKeyFrame(sourceFrame);
                        newObject.KeyFrames.Clear();
                        newObject.KeyFrames[targetFrame] = keyFrame;
                        newObject.StartFrame = targetFrame;
                        newObject.FrameSpan = 1;

                        return newObject;
                    })
                .ToList();
        }

        private void DuplicateFramesInTrack(Project project, Clip clip, IEnumerable<Frame> frames, StopMotionTrack track, Func<IEnumerable<int>, int, IEnumerable<Tuple<int, int>>> duplicateFunc)
        {
            // Sort frames so that operation has consistent result even if selection has arbitrary order
            var sortedFrames = frames.Select(x => track.Frames.IndexOf(x)).OrderBy(x => x).ToList();

            // The current frame count matters only to the at-end function.
            var duplicatedFrames = duplicateFunc(sortedFrames, track.Frames.Count);

            var resultFrames = new List<Frame>();
            foreach (var f in duplicatedFrames)
            {
                // Source frames are read by index as the track stands at this moment, which is why
                // the after-each pairs include the shift from earlier inserts.
                var newFrame = DuplicateFrame(track.Frames[f.Item1], project, clip, appModel);

                // A copy that could not be made is skipped and is not added to the new selection.
                if (newFrame != null)
                {
                    resultFrames.Add(newFrame);

                    FrameCommands.AddFrame(project.CommandBuffer, newFrame, project, track, f.Item2, ViewState, appModel);
                }
            }

            ViewState.SelectedTimelineItems.ChangesIn.OnNext(
                new ReactiveModel.SetDelta(resultFrames.Select(x => new SelectedTimelineObject(track, x)),
                    ViewState.SelectedTimelineItems));

            // duplicatedFrames is enumerated again here; it yields the same pairs each time
            // because it reads only the sorted list and a captured count.
            int lastFrame = duplicatedFrames.Max(x => x.Item2);
            clip.ThumbPosition.Current = clip.DurationOfFrames(lastFrame + 1);
        }

        /// <summary>
        /// Returns a duplicated frame, but does not actually add to the project; the caller must add the
        /// return value to the project state. Returns null if something went wrong.
        /// </summary>
        private static Frame DuplicateFrame(Frame source, Project project, Clip clip, ApplicationModel appModel)
        {
            // The raw image is fetched from the cache; if none is available the frame cannot be
            // copied and null is returned.
            var image = project.ImageCache.GetFrameImage(source, FrameQuality.Raw);
            if (image.IsNone)
            {
                return null;
            }

            var capturedFrame = image.Value;
            // A new bitmap of the same size, pixel format and resolution is made. With the
            // resolutions equal, DrawImage at (0, 0) draws the source pixel for pixel instead of
            // rescaling it by a DPI ratio.
            var newBitmap = new System.Drawing.Bitmap(capturedFrame.Value.Width,
                capturedFrame.Value.Height, capturedFrame.Value.PixelFormat);
            newBitmap.SetResolution(capturedFrame.Value.HorizontalResolution,
                capturedFrame.Value.VerticalResolution);
            using (var graphics = System.Drawing.Graphics.FromImage(newBitmap))
            {
                graphics.DrawImage(capturedFrame.Value, 0, 0);
            }
            // Once its pixels are drawn into the new bitmap, the wrapper returned by the cache is
            // disposed.
            capturedFrame.Dispose();

            var createResult = project.CreateFrame(newBitmap);
            if (createResult.IsNone)
            {
                return null;
            }

            var newFrame = createResult.Value;
            // Apertures, chroma key, transform and masks are copied from the source so the
            // duplicate looks the same.
            newFrame.CleanAperture = source.CleanAperture;
            newFrame.ProductionAperture = source.ProductionAperture;
            newFrame.ChromaKeySettings.Current = source.ChromaKeySettings.Current;
            newFrame.FrameTransform = source.FrameTransform;
            foreach (var shape in source.MaskShapes)
            {
                // Each mask shape is cloned, so editing the duplicate's masks does not move the
                // source's masks.
                newFrame.MaskShapes.Add(shape.Clone());
            }

            return newFrame;
        }

        public void ReverseSelectedFrames(Project project)
        {
            // An empty selection is a no-op; the reverse is done per track.
            if (ViewState.SelectedTimelineItems.Count <= 0)
            {
                return;
            }

            foreach (var group in ViewState.SelectedTimelineItems.GroupBy(x => x.Track))
            {
                if (group.Key is StopMotionTrack)
                {
                    // Reverse all selected frames in this track.
                    ReverseFramesInTrack(project, group.Select(x => x.Object).OfType<Frame>(), (StopMotionTrack)group.Key);
                }
                else if (group.Key is DrawingTrack)
                {
                    ReverseFramesInTrack(group.Select(x => x.Object).OfType<DrawingFrame>(), (DrawingTrack)group.Key);
                }
            }
        }

        /// <summary>
        /// Splits multi-frame objects so that frame holds only single-frame objects, letting the
        /// reverse move each frame's content by changing StartFrame.
        /// </summary>
        private void DrawingFreezeFrame(DrawingTrack track, int frame)
        {
            // Objects with a span of 1 are already confined to one frame and are left alone.
            var affectedObjects = track.Objects
                .Where(x => x.FrameSpan != 1 && x.ShowOnFrame(frame))
                .ToList();
            
            foreach (var obj in affectedObjects)
            {   
                // Two cases share this branch: the object ends on the frame, or the frame is the
                // track's last. The original keeps frames StartFrame to frame-1, and the copy holds
                // only the frozen frame. Example: StartFrame 3, frame 7 gives FrameSpan 7-3 = 4, so
                // frames 3..6.
                if (obj.StartFrame + obj.FrameSpan - 1 == frame || frame == track.Length.Current - 1)
                {
                    // We are freezing on the last frame of the clip or of the object, so we can
                    // just shorten its span and add a new keyframe.
                    var newObj = obj.Copy();
                    // The frozen copy holds one keyframe at this frame, taken from the object's
                    // state there, and lasts one frame.
                    newObj.KeyFrames.Clear();
                    newObj.KeyFrames[frame] = obj.GetKeyFrame(frame);
                    newObj.StartFrame = frame;
                    newObj.FrameSpan = 1;
                    track.Objects.Add(newObj);

                    // Make sure there are keyframes at start and end
                    obj.KeyFrames[frame - 1] = obj.GetKeyFrame(frame - 1);
                    // Keyframes at or after the frozen frame are dropped, after a keyframe is
                    // pinned at frame - 1 so the shortened object keeps its state at its new last
                    // frame.
                    obj.KeyFrames.Where(x => x.Key >= frame).ToList().ForEach(x => obj.KeyFrames.Remove(x.Key));
                    obj.FrameSpan = frame - obj.StartFrame;
                }
                else if (obj.StartFrame == frame)
                {
                    // We are freezing on the first frame of the object, so just decrement
                    // the span and add a new keyframe.
                    var newObj = obj.Copy();
                    // Example: StartFrame 4, span 5 (frames 4 to 8), frame 4. The copy takes frame
                    // 4, and the original starts at 5 with span 4, covering 5 to 8.
                    newObj.KeyFrames.Clear();
                    newObj.KeyFrames[frame] = obj.GetKeyFrame(frame);
                    newObj.StartFrame = frame;
                    newObj.FrameSpan = 1;
                    track.Objects.Add(newObj);

                    // Make sure there are keyframes at start and end
                    obj.KeyFrames[frame + 1] = obj.GetKeyFrame(frame + 1);
                    // A keyframe is pinned at frame + 1 before keys at or below the frame are
                    // removed, so the object still has its state at its new start.
                    obj.KeyFrames.Where(x => x.Key <= frame).ToList().ForEach(x => obj.KeyFrames.Remove(x.Key));
                    obj.StartFrame = frame + 1;
                    obj.FrameSpan--;
                }
                else
                {
                    // We are freezing on a value strictly interior to the existing object, thus
                    // we need to split it into two objects, one of which is frozen.
                    var newObj = obj.Copy();
                    newObj.KeyFrames.Clear();
                    newObj.KeyFrames[frame] = obj.GetKeyFrame(frame);
                    newObj.StartFrame = frame;
                    newObj.FrameSpan = 1;
                    track.Objects.Add(newObj);

                    // Interior split. The copy before the frame keeps frames StartFrame..frame-1,
                    // and the original keeps frame+1 up to its old end frame.
                    var beforeFrame = obj.Copy();
                    // The before part pins a keyframe at frame - 1 and then drops every key from
                    // the frozen frame on.
                    beforeFrame.KeyFrames[frame - 1] = beforeFrame.GetKeyFrame(frame - 1);
                    beforeFrame.KeyFrames.Where(x => x.Key >= frame).ToList().ForEach(x => beforeFrame.KeyFrames.Remove(x.Key));
                    // Example: StartFrame 2, frame 6 gives FrameSpan 6-2 = 4, so frames 2..5.
                    beforeFrame.FrameSpan = frame - obj.StartFrame;
                    track.Objects.Add(beforeFrame);

                    obj.KeyFrames[frame + 1] = obj.GetKeyFrame(frame + 1);
                    obj.KeyFrames.Where(x => x.Key <= frame).ToList().ForEach(x => obj.KeyFrames.Remove(x.Key));
                    // Example: StartFrame 2, span 8 (frames 2 to 9), frame 6. The original moves
                    // to 7 and its span drops by 7 - 2 = 5 to 3, covering 7 to 9.
                    var oldStart = obj.StartFrame;
                    obj.StartFrame = frame + 1;
                    // An endless span (int.MaxValue) stays endless.
                    if (obj.FrameSpan != int.MaxValue)
                        obj.FrameSpan -= obj.StartFrame - oldStart;
                }
            }
        }

        private void ReverseFramesInTrack(IEnumerable<DrawingFrame> frames, DrawingTrack track)
        {
            // Sorted by index, as for stop-motion frames, whatever order the selection holds them in
            frames = frames.OrderBy(x => x.Index).ToList();

            // Make any objects cross frames not cross any of the frames we're reversing
            foreach (var frame in frames)
            {
                // Freezing runs on every selected frame before any object moves, so objects that
                // cross several selected frames are split at each of them.
                DrawingFreezeFrame(track, frame.Index);
            }


            // The i-th frame's objects go to the index i-th from the end.
            var targetIndices = frames.Select(x => x.Index).Reverse().ToList();
            // The objects starting on each frame are gathered before any StartFrame changes;
            // otherwise an object already moved to a later target could be picked up again.
            // Example: frames [2, 4, 7] get targets [7, 4, 2].
            var objectsByFrame = frames.Select(x => 
                track.Objects.Where(y => y.StartFrame == x.Index).ToList()) // Get objects starting on this frame
                .ToList();

            // Reassign frames to objects
            for (int j = 0; j < targetIndices.Count; j++)
            {
                foreach (var obj in objectsByFrame[j])
                {
                    obj.StartFrame = targetIndices[j];
                    // Only the first keyframe is kept, re-keyed to the new start frame.
                    if (obj.KeyFrames.Any())
                    {
                        // Move first keyframe to new value
                        var keyframe = obj.KeyFrames.First().Value;

                        obj.KeyFrames.Clear();
                        obj.KeyFrames[targetIndices[j]] = keyframe;
                    }
                }
            }
            
            // The targets are the same set of indices as the sources, so invalidating them covers
            // every frame that changed.
            targetIndices.ForEach(x =>
            {
                appModel.ScreenState.ViewModelMessaging.InvalidateThumb(track, x);
            });
        }

        private void ReverseFramesInTrack(Project project, IEnumerable<Frame> frames, StopMotionTrack track)
        {
            // Get indices (in increasing order) of these frames
            var sortedFrames = frames.OrderBy(x => track.Frames.IndexOf(x)).ToList();
            // Positions are taken before anything is removed, in ascending order.
            IList<int> trackIndices = sortedFrames.Select(x => track.Frames.IndexOf(x)).ToList();

            // Now reverse them
            sortedFrames.Reverse();

            ViewState.SelectedTimelineItems.Clear();

            // All selected frames are removed before any is reinserted, so the saved indices refer
            // to the final positions.
            foreach (var frame in sortedFrames)
            {
                track.Frames.Remove(frame);
            }

            for (int i = 0; i < sortedFrames.Count; i++)
            {
                
                // Inserting in ascending index order fills each saved slot after the earlier ones
                // are in place. Example: [A,B,C,D,E] with B and D selected becomes [A,C,E], then
                // [A,D,C,E], then [A,D,C,B,E]. The frames list is changed directly, with no undo
                // pair.
                track.Frames.Insert(trackIndices[i], sortedFrames[i]);
            }

            ViewState.SelectedTimelineItems.ChangesIn.OnNext(
                new ReactiveModel.SetDelta(sortedFrames.Select(x => new SelectedTimelineObject(track, x)), null));
            // The whole track is invalidated, since any frame between the first and last selected
            // one may have moved.
            appModel.MediaRendering.ThumbRenderer.InvalidateTrack(track);
        }

        private int TotalFrames(Project project)
        {
            int totalFrames = 0;
            if (project.Clips.Any())
            {
                // Sum over clips of each clip's largest stop-motion frame count. Example: a clip
                // with stop-motion tracks of 30 and 45 frames counts as 45.
                totalFrames = project.Clips.Sum(this.StopMotionFramesForClip);
            }
            return totalFrames;
        }

        private int StopMotionFramesForClip(Clip clip)
        {
            // Aggregate seeded with 0 gives 0 for a clip with no stop-motion tracks.
            return clip.Tracks.OfType<StopMotionTrack>().Select(x => x.Frames.Count).Aggregate(0, Math.Max);
        }

        public void CaptureFrames(Project project, Clip clip, int numFrames)
        {
            if (!appModel.RegistrationConfig.IsRegistered() && TotalFrames(project) >= 1000)
            {
                // If the user is in trial mode, then they can't add more than 1000 frames.
                appModel.ScreenState.ShowDialog(ModalDialog.NotInTrial, null);
            }
            else
            {
                // Without a live frame there is nothing to capture, so the call returns without
                // opening a block.
                var liveFrame = appModel.LiveFeedModel.LiveFrameBuffer.CloneLatest();

                if (liveFrame == null)
                {
                    return;
                }

                // We do the cloning twice to avoid locking up the UI.  The QFret passed to CreateFrame will
                // eventually be completed on a worker thread, so it has to be a copy, and we can't pass in the
                // same object twice.  I think this may block us until the worker thread gets its copy, but not
                // as long, if we didn't clone it twice.
                project.CommandBuffer.BeginBlock();
                // The same live image is stored numFrames times, each from its own clone.
                for (int i = 0; i < numFrames; i++)
                {
                    var liveFrameClone = (Bitmap)liveFrame.Clone();
                    var captureResult = project.CreateFrame(liveFrameClone);
                    // On failure, frames already added in this call stay in the project.
                    if (captureResult.IsNone)
                    {
                        this.appModel.AutosaveController.DiskIOError();
                        // The block is closed and liveFrame disposed before returning.
                        project.CommandBuffer.EndBlock();
                        liveFrame.Dispose();
                        return;
                    }
                    var newFrame = captureResult.Value;

                    // Each frame takes the current capture chroma key and live transform, so later
                    // changes to those settings do not alter frames already captured.
                    newFrame.ChromaKeySettings.Current = this.ViewState.CaptureChromaKeySettings.Current;
                    newFrame.FrameTransform = this.ViewState.LiveTransform.Current;

                    // Add before any mutations to bitmap caused by chroma-key or other filters
                    FrameCommands.AddFrame(project.CommandBuffer, newFrame, project, clip, this.ViewState, appModel);
                }
                project.CommandBuffer.EndBlock();

                // Sent once after all copies are added, not once per copy.
                appModel.ScreenState.ViewModelMessaging.NotifyFrameCaptured();

                // The shared clone is disposed only after all per-frame clones have been made from
                // it.
                liveFrame.Dispose();
            }
        }

        public void ImportFrames(Project project, Clip clip, IEnumerable<string> fileNames)
        {
            string[] files = fileNames.ToArray();

            // Order files using natural string comparison
            Array.Sort(files, new NaturalComparer(System.Globalization.CultureInfo.CurrentUICulture));

            foreach (var fileName in files)
            {
                // Each file gets its own stream and bitmap for the length of one CreateFrame call.
                var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

                var image = (Bitmap)System.Drawing.Image.FromStream(stream);

                var createResult = project.CreateFrame(image);
                // The image is disposed before its stream, since a GDI+ image loaded from a stream
                // needs that stream open for as long as the image exists.
                image.Dispose();
                stream.Dispose();

                // A failure stops the import; files before it stay added, and the later ones are
                // not read.
                if (createResult.IsNone)
                {
                    this.appModel.AutosaveController.DiskIOError();
                    return;
                }

                // Each frame is its own AddFrame call; the import is not bracketed as a block.
                FrameCommands.AddFrame(project.CommandBuffer, createResult.Value, project, clip, this.ViewState, appModel);
            }

            appModel.ScreenState.ViewModelMessaging.NotifyFrameCaptured();
        }

        public void DeleteTimelineSelection(Project project, Clip clip, bool selectBackwards)
        {
            // The new selection is computed from the current one before the selection is cleared.
            var newSelection = DeleteTimelineItems(project, clip, selectBackwards, ViewState.SelectedTimelineItems);
            ViewState.SelectedTimelineItems.Clear();
            foreach (var obj in newSelection)
            {
                ViewState.SelectedTimelineItems.Add(obj);
            }
        }

        /// <summary>
        /// Deletes timeline items (frames or audio clips), and returns a new proposed selection
        /// of timeline objects.
        /// </summary>
        /// <param name="selectBackwards">Indicates whether the selection should be preceding or subsequent the deleted items</param>
        public IEnumerable<SelectedTimelineObject> DeleteTimelineItems(Project project, Clip clip, bool selectBackwards,
            IEnumerable<SelectedTimelineObject> items)
        {
            // Frames and audio clips are removed in two separate passes, and only the frame pass
            // suggests a new selection.
            List<SelectedTimelineObject> newSelection = new List<SelectedTimelineObject>();

            List<Frame> itemFrames = items.Select(x => x.Object).OfType<Frame>().ToList();
            if (itemFrames.Count() > 0)
            {
                // Cheap way to get a frames track
                StopMotionTrack framesTrack = items.Select(x => x.Track).OfType<StopMotionTrack>().First();

                // Get the lowest index frame
                int deletedFrameIndex = itemFrames.Select(x => framesTrack.Frames.IndexOf(x)).Min();

                // Every frame deletion in this call sits inside one block.
                project.CommandBuffer.BeginBlock();
                foreach (var f in itemFrames)
                {
                    FrameCommands.DeleteFrame(project.CommandBuffer, appModel, framesTrack, f);
                }
                project.CommandBuffer.EndBlock();

                appModel.MediaRendering.ThumbRenderer.InvalidateTrack(framesTrack);

                // New frame selection logic: Select the frame before or after the one
                // that we deleted, limited to the range (0, count-1)
                int indexOfNewSelection = selectBackwards ? deletedFrameIndex - 1 : deletedFrameIndex;

                // Example: frames [A,B,C,D,E] with B and C deleted give a lowest index of 1;
                // forwards selects index 1 of [A,D,E], which is D, and backwards selects index 0,
                // which is A.
                if (indexOfNewSelection < 0) indexOfNewSelection = 0;
                if (indexOfNewSelection >= framesTrack.Frames.Count) indexOfNewSelection = framesTrack.Frames.Count - 1;

                // When every frame was deleted the clamp leaves -1, and this check keeps that
                // index from being used.
                if (framesTrack.Frames.Count > 0)
                {
                    // If there are any frames left, add a selection
                    newSelection.Add(new SelectedTimelineObject(framesTrack, framesTrack.Frames[indexOfNewSelection]));
                }
            }

            foreach (var audioClip in
                items.Select(x => x.Object).OfType<AudioClip>().ToList())
            {
                // Each audio clip is removed from the first audio track in the clip that holds it;
                // a clip found on no track is skipped.
                var audioTrack = clip.Tracks.OfType<AudioTrack>().FirstOrDefault(x => x.AudioClips.Contains(audioClip));
                if (audioTrack != null)
                {
                    AudioCommands.RemoveAudioClip(project.CommandBuffer, audioTrack, audioClip);
                }
            }

            return newSelection;
        }
    }
}
