/*
 * Builds the view model for an overlay that edits the mask shapes of one stop-motion frame, as a
 * state machine driven by Rx streams. One BehaviorSubject holds the current editor state. The
 * mouse and key commands registered on the view model are each filtered by the latest state; they
 * issue edits through AppCommands and then push the next state. Handlers read the state through a
 * mirror variable that is updated synchronously, and they run in subscription order, so a handler
 * that changes the state can let a later handler act on the same mouse press. Outputs for shape
 * outlines, vertex handles and the selection box derive from the state and are recomputed when the
 * project changes. Screen points are converted to and from drawing coordinates, where the frame
 * spans -1 to 1 vertically, by a pair of matrices rebuilt from the render target size at each use.
 */
using DraviDor.Imaging;
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using MvvmLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using DrawingMatrix = System.Windows.Media.Matrix;
using MaskEditorState = DraviDor.ViewModel.EditorOverlayDrawing.DrawingEditorState;
using MaskStateSelect = DraviDor.ViewModel.EditorOverlayDrawing.DrawingStateSelect;
using MaskStateVertex = DraviDor.ViewModel.EditorOverlayDrawing.DrawingStateVertex;
using MaskStatePolygon = DraviDor.ViewModel.EditorOverlayDrawing.DrawingStatePolygon;
using System.Reactive.Subjects;

namespace DraviDor.ViewModel.EditorOverlays
{
	public static class StopMotionFrameEditor
	{
		/// <summary>
		/// Side length in screen units of the four square corner handles drawn outside the
		/// selection box. It is also the margin added around the selection output so those handles
		/// fit inside it.
		/// </summary>
		const double ResizeHandleSize = 12;
		/// <summary>
		/// Side length in screen units of the square handle centred on each shape vertex in the
		/// vertex tool.
		/// </summary>
		const double VertexHandleSize = 12;

		/// <summary>
		/// Wires every state transition and output for one frame and returns the view model. The
		/// subscriptions added to its dispose list end with it, and the frame size is captured once
		/// here and never re-read.
		/// </summary>
		public static FRPViewModel Construct (
			AppCommands commands,
			AppQueries queries,
			DrawingState drawingState,
			Frame frame,
			StopMotionTrack track,
			Project project)
		{
			// Fallback size used when the cache has no preview image; the matrices pass it to
			// GrowToAspect against the render size.
			var frameSize = new Size (4, 3);
			// The preview image is fetched only to learn the frame's pixel size, and it is
			// disposed right after reading it.
			var img = project.ImageCache.GetFrameImage (frame, FrameQuality.Preview);
			if (img.IsSome) {
				frameSize = new Size (img.Value.Value.Width, img.Value.Value.Height);
				img.Value.Dispose ();
			}

			var viewModel = new FRPViewModel { ViewName = "StopMotionFrameEditor" };

			// Starts in plain selection mode; as a BehaviorSubject it hands its current state to
			// each new subscriber at once.
			var currentState = new BehaviorSubject<MaskEditorState> (new MaskStateSelect ());

			MaskEditorState latestState = null;
			// Because of that, latestState already holds the initial select state before any
			// handler can run.
			currentState.Subscribe (x => latestState = x);

			// Takes the shape carried by whichever state has one. Select, Vertex,
			// VertexDraggingHandle, Polygon, DrawingPolygon and Rotating carry no selection here
			// and map to null.
			var currentSelection = currentState.Select (x => {
				if (x is MaskStateItemSelected)
					return ((MaskStateItemSelected)x).Shape;
				else if (x is MaskStateDraggingItem)
					return ((MaskStateDraggingItem)x).Shape;
				else if (x is MaskStateVertexItemSelected)
					return ((MaskStateVertexItemSelected)x).Shape;
				else if (x is MaskStateResizing)
					return ((MaskStateResizing)x).Shape;
				else if (x is MaskStateItemSelectedRotate)
					return ((MaskStateItemSelectedRotate)x).Shape;
				else
					return (x is MaskStateDraggingItemRotate) ? ((MaskStateDraggingItemRotate)x).Shape : null;
			});

			MaskShape latestSelection = null;
			// This follows every state push synchronously, so it goes null as soon as a state
			// without a shape is pushed, for example during a vertex drag or a rotation.
			currentSelection.Subscribe (x => latestSelection = x);

			// Switching tools keeps the current selection where the new mode can hold one: Vertex
			// and the default branch re-select the shape, while Polygon always drops it. The
			// subject is subscribed as an observer, so it would also receive a completion or error
			// of the tool stream.
			viewModel.AddToDisposeList (drawingState.ChangeMaskEditTool.Select (x => {
				switch (x) {
					case MaskEditTool.Vertex:
						return latestSelection == null ? (MaskEditorState)new MaskStateVertex () : (MaskEditorState)new MaskStateVertexItemSelected (latestSelection);
					case MaskEditTool.Polygon:
						return new MaskStatePolygon ();
				}
				return latestSelection == null ? (MaskEditorState)new MaskStateSelect () : (MaskEditorState)new MaskStateItemSelected (latestSelection);
			}).Subscribe (currentState));

			// Returns to the current tool's idle state: polygon states are left unchanged,
			// vertex-editing states fall back to Vertex, and all others go to Select.
			Action deselect = () => {
				if (latestState is MaskStatePolygon || latestState is MaskStateDrawingPolygon)
					return; // Don't switch to another state when deselecting
				if (latestState is MaskStateVertexItemSelected || latestState is MaskStateVertexDraggingHandle) {
					currentState.OnNext (new MaskStateVertex ());
				} else {
					currentState.OnNext(new MaskStateSelect());
				}
			};

			// Delete or Backspace removes the selected shape. The selection is read before
			// deselect because pushing the new state clears latestSelection synchronously. Ctrl+C,
			// with exactly Control held, puts a clone of the selection into the internal clipboard
			// as a one-item list and leaves the key unhandled.
			viewModel.RegisterCommand ("KeyDown").Subscribe (vmArgs => {
				var e = (vmArgs as EventParameters).EventArgs as KeyEventArgs;
				if (e.Key == Key.Delete || e.Key == Key.Back) {
					var selectedShape = latestSelection;
					deselect ();

					commands.DeleteMaskShape (selectedShape, frame, track, project);
					e.Handled = true;
				} else if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control && latestSelection != null) {
					var clone = latestSelection.Clone ();
					AppInternalClipboard.Data = new [] { clone }.ToList ();
				}
			});

			// Refresh on external change
			var projectChanged = Observable.Merge (
				project.CommandBuffer.BufferChanged.Select (x => true),
				project.AspectRatio.Select (x => true)
            );
			// Re-pushing the unchanged state makes every state-derived output recompute, so
			// handles, visibility and bounds follow command buffer and aspect ratio changes.
			viewModel.AddToDisposeList (projectChanged.Subscribe (a => {
				currentState.OnNext (latestState);
			}));

			// Get initial frame shapes and also refresh on change
			var frameShapes = Observable.Merge (
				Observable.Repeat(GetShapes(frame, DrawingToScreen(project, frameSize)), 1),
				projectChanged.Select (x => GetShapes(frame, DrawingToScreen(project, frameSize)))
            );
			// The first branch emits once on subscription, using a matrix computed at that moment.
			// GetShapes is lazy, so the frame's shape list is read when the view enumerates the
			// result. Each project change then emits a fresh set with a freshly computed matrix.
			viewModel.RegisterOutput ("Shapes", frameShapes);

			// Vertex handles exist only in the two vertex-editing states. HandlesForShape is lazy,
			// so the squares reflect the shape's points at the time the view enumerates them.
			var handles = currentState.OfType<MaskStateVertexItemSelected> ().Select (x => x.Shape)
						.Merge (currentState.OfType<MaskStateVertexDraggingHandle> ().Select (x => x.Shape))
						.Select (x => HandlesForShape (x, DrawingToScreen (project, frameSize)));

			// Every other state emits an empty list, which clears handles left over from the
			// vertex states.
			var visibleHandles = Observable.Merge(
				currentState.Where (x => !(x is MaskStateVertexItemSelected) && !(x is MaskStateVertexDraggingHandle)).Select(x => Enumerable.Empty<Rect>()),
				handles);
			viewModel.RegisterOutput ("Handles", visibleHandles);

			// Handle selection
			var leftDown = viewModel.RegisterCommand ("MouseLeftButtonDown").Select (x => MouseEventToPoint (x));
			// Each mouse command is reduced to the cursor position relative to the element that
			// raised it.
			var leftUp = viewModel.RegisterCommand ("MouseLeftButtonUp").Select (x => MouseEventToPoint (x));
			var mouseMove = viewModel.RegisterCommand ("MouseMove").Select (x => MouseEventToPoint (x));

			// Gives the selection's screen bounds for the selection box. CombineLatest emits only
			// after both the selection and projectChanged have produced a value. Null selections
			// are dropped, so the box keeps its last bounds while it is hidden.
			var transformedBounds = currentSelection.CombineLatest (projectChanged, (s, inv) => s)
			            .Where (x => x != null)
			            .Select (x => Rect.Transform (x.Bounds (), DrawingToScreen (project, frameSize)));

			// Vertex tool with nothing selected: the first shape in the frame's list whose hit
			// test contains the press becomes the selection, and a miss stays in Vertex.
			viewModel.AddToDisposeList (leftDown
				.Where (x => latestState is MaskStateVertex)
				.Subscribe (point => {
					var drawingPoint = Point.Multiply (point, ScreenToDrawing (project, frameSize));
					var selected = frame.MaskShapes.FirstOrDefault (x => x.HitTest (drawingPoint));
					if (selected != null)
						currentState.OnNext(new MaskStateVertexItemSelected (selected));
					else
						currentState.OnNext(new MaskStateVertex ());
				}));

			// Vertex tool with a shape selected: a press inside one of its vertex handles starts
			// dragging that vertex, with the press stored as the last mouse position. This handler
			// runs after the one above, so a press that has just selected a shape arrives here
			// too. Pressing right on a vertex therefore selects the shape and grabs the vertex at
			// once.
			viewModel.AddToDisposeList (leftDown
				.Where (x => latestState is MaskStateVertexItemSelected)
				.Subscribe (point => {
					var shape = ((MaskStateVertexItemSelected)latestState).Shape;
					// IndexOf yields the first handle containing the press; a negative result
					// means no handle was hit.
					var index = HandlesForShape (shape, DrawingToScreen (project, frameSize)).IndexOf (x => x.Contains (point));
					if (index >= 0) {
						currentState.OnNext (new MaskStateVertexDraggingHandle (shape, index, point));
					} else {
						// Check: could also be selecting another shape
						var drawingPoint = Point.Multiply (point, ScreenToDrawing (project, frameSize));
						var selected = frame.MaskShapes.FirstOrDefault (x => x.HitTest (drawingPoint));
						if (selected != null)
							currentState.OnNext(new MaskStateVertexItemSelected (selected));
						else
							currentState.OnNext(new MaskStateVertex ());
					}
				}));

			// Releasing ends the vertex drag and returns to the selected state for the same shape.
			viewModel.AddToDisposeList (leftUp
				.Where (x => latestState is MaskStateVertexDraggingHandle)
				.Subscribe (point => {
					currentState.OnNext (new MaskStateVertexItemSelected (((MaskStateVertexDraggingHandle)latestState).Shape));
				}));

			viewModel.AddToDisposeList (mouseMove
				.Where (x => latestState is MaskStateVertexDraggingHandle)
				.Subscribe (point => {
					var moveState = (latestState as MaskStateVertexDraggingHandle);
					// Multiplying a Vector by a WPF Matrix ignores the matrix offset, so only the
					// scale turns the pixel step into drawing units. The state is re-pushed with
					// the new point, so each move applies only the distance since the previous
					// one. For example, at a scale of 1/300 per pixel, a 30 pixel move shifts the
					// vertex by 0.1.
					var delta = (point - moveState.LastMousePos) * ScreenToDrawing (project, frameSize);
					commands.MoveMaskHandle (moveState.Shape, moveState.HandleIndex, delta, track, frame, project);
					currentState.OnNext(new MaskStateVertexDraggingHandle (moveState.Shape, moveState.HandleIndex, point));
				}));

			// Select tool: if a shape is already selected, a press inside one of its corner
			// handles starts a resize about the opposite corner. Otherwise the first hit shape
			// starts a drag, and a miss clears the selection.
			viewModel.AddToDisposeList (leftDown
				.Where (x => latestState is MaskStateSelect || latestState is MaskStateItemSelected)
				.Subscribe (point => {
					if (latestState is MaskStateItemSelected) {
						var item = ((MaskStateItemSelected)latestState).Shape;
						var itemBounds = Rect.Transform (item.Bounds (), DrawingToScreen (project, frameSize));
						var handles = HandlesForBounds (itemBounds);
						for (int i = 0; i < handles.Length; i++) {
							if (handles[i].Contains (point)) {
								var anchor = AnchorForHandle (itemBounds, i);
								currentState.OnNext(new MaskStateResizing (item, anchor, point));
								return;
							}
						}
					}
					
					var drawingPoint = Point.Multiply (point, ScreenToDrawing (project, frameSize));
					var selected = frame.MaskShapes.FirstOrDefault (x => x.HitTest (drawingPoint));
					if (selected != null) {
						// suppressInvert is false only when the press lands on the shape that was
						// already selected. Releasing that press without moving then switches to
						// rotate mode.
						var suppressInvert = !(latestState is MaskStateItemSelected && ((MaskStateItemSelected)latestState).Shape == selected);
						currentState.OnNext(new MaskStateDraggingItem (selected, suppressInvert, point, point));
					} else {
						currentState.OnNext(new MaskStateSelect ());
					}
				}));

            // Rotate mode: a press on any corner handle starts a rotation about the centre of the
            // shape's screen bounds. A press on the same shape starts a drag that returns to
            // resize mode if released without moving. A press on another shape starts an ordinary
            // drag, and a miss clears the selection.
            viewModel.AddToDisposeList (leftDown
                .Where(x => latestState is MaskStateItemSelectedRotate)
                .Subscribe(point => {
                    var item = ((MaskStateItemSelectedRotate)latestState).Shape;
                    var itemBounds = Rect.Transform (item.Bounds (), DrawingToScreen (project, frameSize));
                    var handles = HandlesForBounds (itemBounds);
                    for (int i=0; i<handles.Length; i++) {
                        if (handles [i].Contains (point)) {
                            var anchor = new Point (itemBounds.X + itemBounds.Width / 2, itemBounds.Y + itemBounds.Height / 2);
                            currentState.OnNext(new MaskStateRotating (item, anchor, point));
                            return;
                        }
                    }

                    var drawingPoint = Point.Multiply (point, ScreenToDrawing (project, frameSize));
                    var selected = frame.MaskShapes.FirstOrDefault (x => x.HitTest (drawingPoint));
                    if (selected != null) {
                        if (((MaskStateItemSelectedRotate)latestState).Shape != selected) {
                            currentState.OnNext(new MaskStateDraggingItem (selected, true, point, point));
                        } else {
                            
                            currentState.OnNext(new MaskStateDraggingItemRotate (selected, false, point, point));
                        }
                    } else {
                        currentState.OnNext(new MaskStateSelect ());
                    }
                }));

			viewModel.AddToDisposeList (mouseMove
				.Where (x => latestState is MaskStateResizing)
				.Subscribe (point => {
					var moveState = (latestState as MaskStateResizing);

					// The stored anchor and mouse points are in screen units; they are converted
					// with the matrix for the current render size on every move.
					var screenToDrawing = ScreenToDrawing (project, frameSize);
					var lastPos = Point.Multiply (moveState.LastMousePos, screenToDrawing);
					var curPos = Point.Multiply (point, screenToDrawing);
					var anchor = Point.Multiply (moveState.anchor, screenToDrawing);

					var lastOffset = (lastPos - anchor);
					var curOffset = (curPos - anchor);
					// The scale on each axis is the ratio of the current to the previous distance
					// from the anchor. For example, with the anchor at x=0, the previous x at 2
					// and the current x at 3, the scale is 1.5. Because the state is re-issued
					// with the new point, successive moves compose. A move onto the anchor's line
					// would scale by 0 and flatten the shape for good, so it is skipped; a zero
					// previous distance leaves that axis unscaled.
					if (curOffset.X == 0 || curOffset.Y == 0)
						return;
					var scale = new Vector (lastOffset.X == 0 ? 1 : curOffset.X / lastOffset.X, lastOffset.Y == 0 ? 1 : curOffset.Y / lastOffset.Y);

					var transform = new DrawingMatrix ();
					transform.ScaleAt (scale.X, scale.Y, anchor.X, anchor.Y);
					commands.TransformMaskShape (moveState.Shape, transform, track, frame, project);
					currentState.OnNext(new MaskStateResizing (moveState.Shape, moveState.anchor, point));
				}));

            viewModel.AddToDisposeList (mouseMove
                .Where (x => latestState is MaskStateRotating)
                .Subscribe (point => {
                    var moveState = (latestState as MaskStateRotating);

                    var screenToDrawing = ScreenToDrawing (project, frameSize);
                    var lastPos = Point.Multiply (moveState.LastMousePos, screenToDrawing);
                    var curPos = Point.Multiply (point, screenToDrawing);
                    var anchor = Point.Multiply (moveState.anchor, screenToDrawing);

                    // AngleBetween gives the signed angle in degrees from the previous offset to
                    // the current one, which is the unit RotateAt expects. For example, offsets
                    // (1,0) then (0,1) give 90. Re-pushing the state with the new point means each
                    // move rotates only by the change since the last one.
                    var angle = Vector.AngleBetween (lastPos - anchor, curPos - anchor);
                    var transform = new DrawingMatrix ();
                    transform.RotateAt (angle, anchor.X, anchor.Y);
                    commands.TransformMaskShape (moveState.Shape, transform, track, frame, project);
                    currentState.OnNext (new MaskStateRotating (moveState.Shape, moveState.anchor, point));
                }));

            // Releasing a rotation stays in rotate mode for the same shape.
            viewModel.AddToDisposeList (leftUp
                .Where(x => latestState is MaskStateRotating)
                .Subscribe(a => {
                    currentState.OnNext (new MaskStateItemSelectedRotate (((MaskStateRotating)latestState).Shape));
                })
            );


            // Releasing a resize returns to resize mode for the same shape.
            viewModel.AddToDisposeList (leftUp
                .Where(x => latestState is MaskStateResizing)
                .Subscribe(a => {
                    currentState.OnNext (new MaskStateItemSelected (((MaskStateResizing)latestState).Shape));
                }));


            viewModel.AddToDisposeList (leftUp
				.Where (x => latestState is MaskStateDraggingItem)
				.Subscribe (point => {
					var state = (MaskStateDraggingItem)latestState;
					// Travel over 5 units from the press counts as a drag and keeps resize mode. A
					// shorter press and release on the shape that was already selected counts as a
					// click and switches to rotate mode. For example, a press at (10,10) and a
					// release at (13,14) travel exactly 5, which still counts as a click.
					currentState.OnNext ((point - state.InitialMousePos).Length > 5 || state.suppressInvert ? 
                        (MaskEditorState) new MaskStateItemSelected (state.Shape) : new MaskStateItemSelectedRotate(state.Shape));
				}));

            // Works like the handler above for rotate mode: a drag keeps rotate mode, and a click
            // toggles back to resize mode.
            viewModel.AddToDisposeList (leftUp
                .Where (x => latestState is MaskStateDraggingItemRotate)
                .Subscribe (point => {
                    var state = (MaskStateDraggingItemRotate)latestState;
                    currentState.OnNext ((point - state.InitialMousePos).Length > 5 || state.suppressInvert ?
                        (MaskEditorState)new MaskStateItemSelectedRotate (state.Shape) : new MaskStateItemSelected(state.Shape));
                }));

            // InitialMousePos stays at the press so the release can measure the total travel.
            // LastMousePos advances, so each move translates the shape only by the step since the
            // previous one.
            viewModel.AddToDisposeList (mouseMove
				.Where (x => latestState is MaskStateDraggingItem)
				.Subscribe (point => {
					var moveState = (latestState as MaskStateDraggingItem);
					DoMoveShape(point, moveState.LastMousePos, ScreenToDrawing (project, frameSize), commands, moveState.Shape, track, frame, project);
					currentState.OnNext (new MaskStateDraggingItem (moveState.Shape, moveState.suppressInvert, moveState.InitialMousePos, point));
				}));

            // Does the same as the handler above for a drag that began in rotate mode, so the
            // release can still decide between the two modes.
            viewModel.AddToDisposeList (mouseMove
                .Where (x => latestState is MaskStateDraggingItemRotate)
                .Subscribe (point => {
                    var moveState = (latestState as MaskStateDraggingItemRotate);
                    DoMoveShape(point, moveState.LastMousePos, ScreenToDrawing (project, frameSize), commands, moveState.Shape, track, frame, project);
                    currentState.OnNext (new MaskStateDraggingItemRotate (moveState.Shape, moveState.suppressInvert, moveState.InitialMousePos, point));
                }));

			// Polygon tool: the first press adds a one-point polygon to the frame and switches to
			// drawing it.
			viewModel.AddToDisposeList (leftDown
				.Where (x => latestState is MaskStatePolygon)
				.Subscribe (point => {
					var drawingPoint = Point.Multiply (point, ScreenToDrawing (project, frameSize));
					var addShape = new PolygonMaskShape { Points = { drawingPoint } };
					commands.AddMaskShape (frame, addShape, track, project);
					currentState.OnNext (new MaskStateDrawingPolygon (addShape));
				}));

			// Each later press appends a point to the polygon being drawn. Drawing stops only when
			// a tool change replaces the state, since deselect leaves polygon states alone.
			viewModel.AddToDisposeList(leftDown
				.Where(x => latestState is MaskStateDrawingPolygon)
				.Subscribe(point => {
					var drawingPoint = Point.Multiply(point, ScreenToDrawing(project, frameSize));
					var shape = ((MaskStateDrawingPolygon)latestState).Shape;
					// The press that starts a polygon reaches here too, after the handler above
					// has added its point; it adds no second copy.
					if (shape.Points.Last() == drawingPoint)
						return;
					commands.AddPolygonMaskPoint(shape, drawingPoint, track, frame, project);
					currentState.OnNext(new MaskStateDrawingPolygon(shape));
				}));

			var handleSize = ResizeHandleSize;

			// The box shows in every state that carries a selected item. Rotating is not among
			// them because it maps to no selection.
			viewModel.RegisterOutput("SelectionVisibility", currentState
				.Select(x => (x is MaskStateItemSelected) || (x is MaskStateDraggingItem) || 
                    (x is MaskStateResizing) || (x is MaskStateItemSelectedRotate) || (x is MaskStateDraggingItemRotate) 
				            ? Visibility.Visible : Visibility.Collapsed));

            // The corner handles act as resize handles in ItemSelected and DraggingItem and as
            // rotate handles in the two rotate-mode states. They are hidden during an active
            // resize or rotation.
            viewModel.RegisterOutput("SizeHandleVisibility", currentState
                .Select(x => (x is MaskStateItemSelected) || (x is MaskStateDraggingItem)
                    ? Visibility.Visible : Visibility.Collapsed));

            viewModel.RegisterOutput("RotateHandleVisibility", currentState
                .Select(x => (x is MaskStateItemSelectedRotate) || (x is MaskStateDraggingItemRotate)
                    ? Visibility.Visible : Visibility.Collapsed));

			// The box is widened by the handle size on each side so the corner handles just
			// outside the bounds fall inside it. For bounds at (100,50) sized 200x80, the margin
			// is (88,38) and the size is 224x104.
			viewModel.RegisterOutput("SelectionMargin", transformedBounds.Select(x => new Thickness (x.X - handleSize, x.Y - handleSize, 0, 0)));
			viewModel.RegisterOutput("SelectionWidth", transformedBounds.Select(x => x.Width + handleSize * 2));
			viewModel.RegisterOutput("SelectionHeight", transformedBounds.Select(x => x.Height + handleSize * 2));

			return viewModel;
		}

		/// <summary>
		/// Translates the shape by the mouse step converted to drawing units. Only the matrix scale
		/// applies, because a Vector product ignores the offset.
		/// </summary>
		static void DoMoveShape(Point curPoint, Point lastMousePos, DrawingMatrix screenToDrawing, AppCommands commands, MaskShape shape, StopMotionTrack track, Frame frame, Project project)
		{
            var delta = (curPoint - lastMousePos) * screenToDrawing;
            var translate = new DrawingMatrix ();
            translate.Translate (delta.X, delta.Y);
            commands.TransformMaskShape (shape, translate, track, frame, project);
        }

        /// <summary>
        /// Places the four squares just outside the bounds' corners, in the order top-left,
        /// bottom-left, bottom-right, top-right; AnchorForHandle relies on this order.
        /// </summary>
        static Rect[] HandlesForBounds (Rect bounds)
        {
            return new Rect[] {
                new Rect (bounds.X - ResizeHandleSize, bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize),
                new Rect (bounds.X - ResizeHandleSize, bounds.Bottom, ResizeHandleSize, ResizeHandleSize),
                new Rect (bounds.Right, bounds.Bottom, ResizeHandleSize, ResizeHandleSize),
                new Rect (bounds.Right, bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize)
            };
        }

        /// <summary>
        /// Returns the corner opposite the given handle, which stays fixed during a resize; for
        /// example, handle 0 at the top-left pairs with the bottom-right corner. Any other index
        /// falls back to the top-left corner.
        /// </summary>
        static Point AnchorForHandle (Rect bounds, int handle)
        {
            switch (handle) {
                case 0:
                    return bounds.BottomRight;
                case 1:
                    return bounds.TopRight;
                case 2:
                    return bounds.TopLeft;
                case 3:
                    return bounds.BottomLeft;
                default:
                    return bounds.TopLeft;
            }
        }

		/// <summary>
		/// Lazily yields a square centred on each handle point of the shape after mapping the point
		/// to screen space. Each enumeration re-reads the shape, so the squares track later edits.
		/// </summary>
		static IEnumerable<Rect> HandlesForShape (MaskShape shape, DrawingMatrix drawingToScreen)
		{
			foreach (var h in shape.Handles()) {
				var screenPos = Point.Multiply (h, drawingToScreen);
				yield return new Rect (screenPos.X - VertexHandleSize / 2,
									   screenPos.Y - VertexHandleSize / 2,
									   VertexHandleSize, VertexHandleSize);
			}
		}

		/// <summary>
		/// Returns the position relative to the element that raised the event, read from the
		/// wrapped mouse event arguments.
		/// </summary>
		static Point MouseEventToPoint(object arg)
		{
			var parameters = arg as EventParameters;
			return (parameters.EventArgs as MouseEventArgs).GetPosition((IInputElement)parameters.Sender);
		}

		/// <summary>
		/// Converts the integer size returned by the render-target helper into a WPF size.
		/// </summary>
		static System.Windows.Size ToWPF(System.Drawing.Size size)
		{
			return new System.Windows.Size(size.Width, size.Height);
		}

		/// <summary>
		/// Inverts DrawingToScreen: it removes the centring offset, divides by half the grown
		/// height, then shifts by (-aspect, -1). The frame's top-left corner lands at (-aspect, -1)
		/// and its centre at (0, 0). WPF Matrix Translate and Scale append, so the steps apply in
		/// call order.
		/// </summary>
		static DrawingMatrix ScreenToDrawing(Project project, Size frameSize)
		{
			var renderSize = ToWPF (ViewModelHelpers.GetRenderTargetSize (project));
			var frameSizeScreenResolution = renderSize.GrowToAspect (frameSize);
			var offset = new Vector (-(frameSizeScreenResolution.Width - renderSize.Width) / 2,
									 -(frameSizeScreenResolution.Height - renderSize.Height) / 2);
			var aspect = frameSizeScreenResolution.Width / frameSizeScreenResolution.Height;
			var verticalExtent = 1d;
			var size = frameSizeScreenResolution.Height / 2;
			var mat = new DrawingMatrix();
			mat.Translate (-offset.X, -offset.Y);
			mat.Scale(1/size, 1/size);
			mat.Translate (-aspect, -verticalExtent);
			return mat;
		}

		/// <summary>
		/// Maps drawing coordinates, where the frame spans -aspect to aspect horizontally and -1 to
		/// 1 vertically, onto the grown frame rectangle. If the grown size equals an 800x600 render
		/// size, the offset is zero, aspect is 4/3 and size is 300, so (0,0) maps to (400,300).
		/// Both matrices read the render size on every call.
		/// </summary>
		public static DrawingMatrix DrawingToScreen(Project project, Size frameSize)
		{
			var renderSize = ToWPF (ViewModelHelpers.GetRenderTargetSize (project));
			var frameSizeScreenResolution = renderSize.GrowToAspect (frameSize);
			// The offset is half the size difference, negated, so the grown rectangle shares its
			// centre with the render target.
			var offset = new Vector(-(frameSizeScreenResolution.Width - renderSize.Width) / 2,
									 -(frameSizeScreenResolution.Height - renderSize.Height) / 2);
			var aspect = frameSizeScreenResolution.Width / frameSizeScreenResolution.Height;
			var verticalExtent = 1d;
			var size = frameSizeScreenResolution.Height / 2;
			var mat = new DrawingMatrix();
			mat.Translate (aspect, verticalExtent);
			mat.Scale(size, size);
			mat.Translate (offset.X, offset.Y);
			return mat;
		}

		/// <summary>
		/// Lazily yields each polygon's points, mapped to screen space, as a PointCollection. Other
		/// mask shape types are skipped and get no outline.
		/// </summary>
		static IEnumerable<IList<Point>> GetShapes (Frame frame, DrawingMatrix transform)
		{
			foreach (var item in frame.MaskShapes) 
            {
				if (item is PolygonMaskShape) {
					var c = (PolygonMaskShape)item;
					yield return (new PointCollection ((c.Points.ToList ().Select (x => Point.Multiply (x, transform)))));
				}
			}
		}
	}
}
