/*
 * Builds the view model for the overlay that edits the drawing objects of one track on one frame,
 * run as a state machine. A BehaviorSubject holds the current editor state. Each new state gets a
 * matching handler built over a shared StateContext. Key, text and mouse commands are passed to
 * that handler, and the state it returns replaces the current one only when it differs. Every
 * output the view binds to is derived from the state stream: the selection frame and its handles,
 * the drag-select rectangle, vertex handles and a blinking text caret. The two public matrices
 * convert between screen pixels and drawing space.
 */
using DraviDor.Model;
using DraviDor.ReactiveModelView;
using MvvmLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Reactive.Linq;
using System.Reactive;
using LorsaRix.Common;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public static class DrawingFrameEditor
    {
        /// <summary>
        /// Both sizes are in screen pixels. Resize handles sit fully outside the selection bounds,
        /// while vertex handles are centred on their point.
        /// </summary>
        const double ResizeHandleSize = 12;
        const double VertexHandleSize = 12;
        /// <summary>
        /// Makes one view model per track and frame. The frame number is used for every key-frame
        /// and bounds lookup below, and the clip is used only when deleting.
        /// </summary>
        public static FRPViewModel Construct(AppCommands commands, AppQueries queries, DrawingState drawingState, DrawingTrack track, int frame, Project project, Clip clip, ScreenState screenState)
        {
            var vm = new FRPViewModel() { ViewName = "DrawingFrameEditor" };

            // This is a function, not a list, so the objects are queried again on each call and
            // come back in the reverse of the query's order.
            Func<IEnumerable<DrawingObject>> objectsForFrame = () => queries.DrawingObjectsForFrame(track, frame).Reverse();
            // Editing starts in the plain select state. Because a BehaviorSubject replays its
            // value, each subscription below receives that state at once, so a handler already
            // exists when Construct returns.
            var currentState = new BehaviorSubject<DrawingEditorState>(new DrawingStateSelect());

            DrawingEditorState latestState = null;
            // This subscription is made first, so latestState is updated before the selection and
            // the handler react to the same state.
            currentState.Subscribe(x => latestState = x);

            // Returns true only when a new state was pushed. The key handlers use it to decide
            // whether the key was consumed. A handler that returns the state it was given changes
            // nothing and yields false.
            Func<DrawingEditorState, bool> changeState = newState =>
            {
                if (newState != latestState)
                {
                    currentState.OnNext(newState);
                    return true;
                }
                return false;
            };

            // Shared by the state subscription, which replaces it, and by every input command,
            // which reads it.
            IStateHandler stateHandler = null;

            // Only the states that carry a selection expose it. Any other state, for example a
            // drawing tool, maps to an empty sequence, which clears the shared selection.
            var selectedItems = currentState.Select(x =>
            {
                if (x is DrawingStateItemsSelected) return ((DrawingStateItemsSelected)x).SelectedItems;
                if (x is DrawingStateDragSelect) return ((DrawingStateDragSelect)x).SelectedItems;
                if (x is DrawingStateDraggingItems) return ((DrawingStateDraggingItems)x).SelectedItems;
                if (x is DrawingStateItemsSelectedRotate) return ((DrawingStateItemsSelectedRotate)x).SelectedItems;
                if (x is DrawingStateDraggingItemsRotate) return ((DrawingStateDraggingItemsRotate)x).SelectedItems;
                if (x is DrawingStateRotating) return ((DrawingStateRotating)x).SelectedItems;
                if (x is DrawingStateResizing) return ((DrawingStateResizing)x).SelectedItems;
                if (x is DrawingStateVertexItemsSelected) return ((DrawingStateVertexItemsSelected)x).SelectedItems;
                if (x is DrawingStateVertexDraggingHandle) return ((DrawingStateVertexDraggingHandle)x).SelectedItems;
                return Enumerable.Empty<DrawingObject>();
            });

            selectedItems.Subscribe(x => drawingState.SelectedDrawingObjects.Current = x);
            // A selection made from outside goes straight into the subject without the changeState
            // check, so it always rebuilds the handler.
            drawingState.ChangeSelection.Subscribe(x => currentState.OnNext(new DrawingStateItemsSelected(x)));

            currentState.Subscribe(state =>
            {
                // A fresh context is built for each state. Its lambdas compute DrawingToScreen
                // only when they are called, so a render size that changed in the meantime is
                // used.
                StateContext context = new StateContext(
                    /* project */ project,
                    /* track */ track,
                    /* frame */ frame,
                    /* objectsForFrame */ objectsForFrame,
                    /* screenToDrawing */ () => ScreenToDrawing(project),
                    /* selectionBounds */ items => Rect.Transform(DrawingSpaceBounds(items, frame), DrawingToScreen(project)),
                    /* handlesForBounds */ bounds => HandlesForBounds(bounds),
                    /* anchorForHandle */ (bounds, handle) => AnchorForHandle(bounds, handle),
                    /* vertexHandles */ items => VertexHandles(items, DrawingToScreen(project), frame).ToList(),
                    /* createCommandBuffer */ commands);
                // Each state type gets its own handler, constructed from that state and the shared
                // context. The handler only lives until the next state arrives.
                new SwitchType(state).Case<DrawingStateSelect>(x => stateHandler = new SelectStateHandler(x, context))
                                     .Case<DrawingStateDragSelect>(x => stateHandler = new DragSelectStateHandler(x, context))
                                     .Case<DrawingStateDraggingItems>(x => stateHandler = new DraggingItemsStateHandler(x, context))
                                     .Case<DrawingStateItemsSelected>(x => stateHandler = new ItemsSelectedStateHandler(x, context))
                                     .Case<DrawingStateItemsSelectedRotate>(x => stateHandler = new ItemsSelectedRotateStateHandler(x, context))
                                     .Case<DrawingStateDraggingItemsRotate>(x => stateHandler = new DraggingItemsRotateStateHandler(x, context))
                                     .Case<DrawingStateResizing>(x => stateHandler = new ResizingStateHandler(x, context))
                                     .Case<DrawingStateRotating>(x => stateHandler = new RotatingStateHandler(x, context))
                                     .Case<DrawingStateVertex>(x => stateHandler = new VertexStateHandler(x, context))
                                     .Case<DrawingStateVertexItemsSelected>(x => stateHandler = new VertexItemsSelectedStateHandler(x, context))
                                     .Case<DrawingStateVertexDraggingHandle>(x => stateHandler = new VertexDraggingHandleStateHandler(x, context))
                                     .Case<DrawingStateRectangle>(x => stateHandler = new RectangleStateHandler(x, context))
                                     .Case<DrawingStateRectanglePrepare>(x => stateHandler = new RectanglePrepareStateHandler(x, context))
                                     .Case<DrawingStateRectangleDraw>(x => stateHandler = new RectangleDrawStateHandler(x, context))
                                     .Case<DrawingStateEllipse>(x => stateHandler = new EllipseStateHandler(x, context))
                                     .Case<DrawingStateEllipsePrepare>(x => stateHandler = new EllipsePrepareStateHandler(x, context))
                                     .Case<DrawingStateEllipseDraw>(x => stateHandler = new EllipseDrawStateHandler(x, context))
                                     .Case<DrawingStatePolygon>(x => stateHandler = new PolygonStateHandler(x, context))
                                     .Case<DrawingStatePolygonDrawing>(x => stateHandler = new PolygonDrawingStateHandler(x, context))
                                     .Case<DrawingStateFreehand>(x => stateHandler = new FreehandStateHandler(x, context))
                                     .Case<DrawingStateFreehandDrawing>(x => stateHandler = new FreehandDrawingStateHandler(x, context))
                                     .Case<DrawingStateText>(x => stateHandler = new TextStateHandler(x, context))
                                     .Case<DrawingStateTextEditing>(x => stateHandler = new TextEditingStateHandler(x, context));
            });

            // The active handler sees the key first. If it produces no new state, Delete or
            // Backspace removes the selected objects. Ctrl+C copies the frame's objects but leaves
            // the event unhandled. Modifiers must be exactly Control, so Ctrl+Shift+C does not
            // copy.
            vm.RegisterCommand("KeyDown").Subscribe(vmArgs =>
            {
                var e = (vmArgs as EventParameters).EventArgs as KeyEventArgs;
                if (stateHandler != null)
                {
                    if (changeState(stateHandler.KeyDown(e.Key)))
                    {
                        e.Handled = true;
                    }
                    else if (e.Key == Key.Delete || e.Key == Key.Back)
                    {
                        commands.DeleteSelectedDrawingObjects(clip, project);
                        e.Handled = true;
                    }
                    else if (e.Key == Key.C && Keyboard.Modifiers == ModifierKeys.Control)
                    {
                        drawingState.CopyDrawingObjects(frame);
                    }
                }
            });

            // Typed text goes to the handler, which matters mainly while text is being edited. The
            // event is marked handled only if the state changed.
            vm.RegisterCommand("TextInput").Subscribe(vmArgs =>
            {
                var e = (vmArgs as EventParameters).EventArgs as TextCompositionEventArgs;
                if (stateHandler != null && changeState(stateHandler.TextInput(e.Text)))
                {
                    e.Handled = true;
                }
            });

            // Mouse positions are taken relative to the element that raised the event, and the
            // true/false result of changeState is not used.
            vm.AddToDisposeList(vm.RegisterCommand("MouseLeftButtonDown").Select(x => MouseEventToPoint(x)).Where(x => stateHandler != null).Subscribe(x =>
            {
                changeState(stateHandler.MouseDown(x));
            }));

            vm.AddToDisposeList(vm.RegisterCommand("MouseLeftButtonUp").Select(x => MouseEventToPoint(x)).Where(x => stateHandler != null).Subscribe(x =>
            {
                changeState(stateHandler.MouseUp(x));
            }));

            vm.AddToDisposeList(vm.RegisterCommand("MouseMove").Select(x => MouseEventToPoint(x)).Where(x => stateHandler != null).Subscribe(x =>
            {
                changeState(stateHandler.MouseMove(x));
            }));

            // Choosing a tool maps to that tool's idle state. Subscribing the subject itself as
            // the observer skips changeState, so picking the same tool again still builds a new
            // handler. A completion or error from the tool stream is passed on into the subject as
            // well.
            vm.AddToDisposeList(drawingState.ChangeDrawingEditTool.Select<DrawingMode,DrawingEditorState>(x =>
            {
                switch (x)
                {
                    // Vertex editing and the fallback case keep the current selection when there
                    // is one. They read it from SelectedDrawingObjects, which the subscription
                    // above keeps in step with the state.
                    case DrawingMode.VertexEdit: return drawingState.SelectedDrawingObjects.Current.Any() ? (DrawingEditorState)new DrawingStateVertexItemsSelected(drawingState.SelectedDrawingObjects.Current) : new DrawingStateVertex();
                    case DrawingMode.Ellipse: return new DrawingStateEllipse();
                    case DrawingMode.Rectangle: return new DrawingStateRectangle();
                    case DrawingMode.Polygon: return new DrawingStatePolygon();
                    case DrawingMode.Freehand: return new DrawingStateFreehand();
                    case DrawingMode.Text: return new DrawingStateText();
                    default: return drawingState.SelectedDrawingObjects.Current.Any() ? (DrawingEditorState)new DrawingStateItemsSelected(drawingState.SelectedDrawingObjects.Current) : new DrawingStateSelect();
                }
            })
            .Subscribe(currentState));

            // Vertex handles appear only in the two vertex states. Elsewhere the output becomes an
            // empty sequence.
            var vertexHandleBounds = currentState.Select(x =>
            {
                if (x is DrawingStateVertexItemsSelected) return ((DrawingStateVertexItemsSelected)x).SelectedItems;
                if (x is DrawingStateVertexDraggingHandle) return  ((DrawingStateVertexDraggingHandle)x).SelectedItems;
                return Enumerable.Empty<DrawingObject>();
            }).Select(x => VertexHandles(x, DrawingToScreen(project), frame));

            vm.RegisterOutput<IEnumerable<Rect>>("Handles",vertexHandleBounds);

            // Bounds are recomputed both when the selection changes and when the command buffer
            // changes, for example after a move. CombineLatest emits nothing until BufferChanged
            // has fired once. Objects no longer on the track are filtered out first, so deleted
            // items drop out of the frame.
            var selectionBounds = selectedItems.CombineLatest(project.CommandBuffer.BufferChanged.Select(x => true), (s,inv) => s).Select(items => Rect.Transform(DrawingSpaceBounds(items.Where(x => track.Objects.Contains(x)), frame), DrawingToScreen(project)) );

            // The frame is grown by one resize handle on each side so the
            // corner handles, which sit outside the bounds, fall inside it. For example, bounds
            // (100,50,200,80) give margin (88,38), width 224 and height 104.
            vm.RegisterOutput<Visibility>("SelectionVisibility", currentState.Select(x => x is DrawingStateItemsSelected || x is DrawingStateDragSelect || x is DrawingStateDraggingItems || x is DrawingStateResizing || x is DrawingStateItemsSelectedRotate || x is DrawingStateDraggingItemsRotate || x is DrawingStateRotating).ToVisibility());
            // Resize handles show only while idle with a selection or while dragging it. Rotate
            // handles show only in the two rotate-mode counterparts of those states.
            vm.RegisterOutput<Visibility>("SizeHandleVisibility", currentState.Select(x => x is DrawingStateItemsSelected || x is DrawingStateDraggingItems).ToVisibility());
            vm.RegisterOutput<Visibility>("RotateHandleVisibility", currentState.Select(x => x is DrawingStateItemsSelectedRotate || x is DrawingStateDraggingItemsRotate).ToVisibility());
            vm.RegisterOutput<Thickness>("SelectionMargin", selectionBounds.Select(x => new Thickness(x.X - ResizeHandleSize, x.Y - ResizeHandleSize, 0, 0)));
            vm.RegisterOutput<double>("SelectionWidth", selectionBounds.Select(x => x.Width + (ResizeHandleSize * 2)));
            vm.RegisterOutput<double>("SelectionHeight", selectionBounds.Select(x => x.Height + (ResizeHandleSize * 2)));

            // Rect built from two points takes the smaller coordinates and the absolute
            // differences, so a drag from (50,80) up-left to (20,30) gives X 20, Y 30, width 30
            // and height 50.
            var selectionArea = currentState.OfType<DrawingStateDragSelect>().Select(x => new Rect(x.StartPoint, x.CurrentPoint));
            vm.RegisterOutput<Visibility>("DragSelectionVisibility", currentState.Select(x => x is DrawingStateDragSelect).ToVisibility());
            vm.RegisterOutput<Thickness>("DragSelectionMargin", selectionArea.Select(x => new Thickness(x.X, x.Y, 0, 0)));
            vm.RegisterOutput<double>("DragSelectionWidth", selectionArea.Select(x => x.Width));
            vm.RegisterOutput<double>("DragSelectionHeight", selectionArea.Select(x => x.Height));

            // The timer ticks at once and then every half second on the dispatcher. Each tick
            // flips the toggle, so while text is being edited the caret is visible from the first
            // tick and blinks with a one-second cycle.
            vm.RegisterOutput<Visibility>("CaretVisibility", currentState.Select(x => x is DrawingStateTextEditing).CombineLatest(ToggleObservable(Observable.Timer(DateTimeOffset.Now, TimeSpan.FromSeconds(0.5)).ObserveOnDispatcher()), (x, y) => x && y).ToVisibility());
            // Each coordinate output recomputes the caret line from the latest editing state.
            vm.RegisterOutput<double>("CaretX1", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item1.X));
            vm.RegisterOutput<double>("CaretY1", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item1.Y));
            vm.RegisterOutput<double>("CaretX2", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item2.X));
            vm.RegisterOutput<double>("CaretY2", currentState.OfType<DrawingStateTextEditing>().Select(x => CaretPoints(x, frame, DrawingToScreen(project)).Item2.Y));

            return vm;
        }

        /// <summary>
        /// Emits true, false, true and so on, one value per source item. The flag lives outside
        /// Create, so every subscriber flips the same one. Unsubscribing ends the source
        /// subscription too.
        /// </summary>
        private static IObservable<bool> ToggleObservable<T>(IObservable<T> source)
        {
            bool state = false;
            return Observable.Create<bool>(observer =>
            {
                var subscription = source.Subscribe(a =>
                {
                    state = !state;
                    observer.OnNext(state);
                });
                return () => subscription.Dispose();
            });
        }

        /// <summary>
        /// The caret is a vertical segment from y 0 to y 1 in the shape's own space, at the width
        /// of the text before the caret. It is mapped first by the shape's key-frame matrix into
        /// drawing space and then to screen pixels.
        /// </summary>
        private static Tuple<Point, Point> CaretPoints(DrawingStateTextEditing state, int frame, Matrix drawingToScreen)
        {
            var caretX = state.Shape.GetWidth(state.CaretPosition);
            var point1Drawing = new Point(caretX, 0);
            var point2Drawing = new Point(caretX, 1);
            var matrix = state.Shape.GetKeyFrame(frame).GetMatrix();
            var point1Screen = Point.Multiply(Point.Multiply(point1Drawing, matrix), drawingToScreen);
            var point2Screen = Point.Multiply(Point.Multiply(point2Drawing, matrix), drawingToScreen);
            return new Tuple<Point, Point>(point1Screen, point2Screen);
        }

        /// <summary>
        /// Unions the bounds of every item for the frame. With no items it returns Rect.Empty. The
        /// sequence is enumerated up to three times, so a lazy filter is run again on each pass.
        /// </summary>
        static Rect DrawingSpaceBounds(IEnumerable<DrawingObject> items, int frame)
        {
            if (!items.Any()) return Rect.Empty;
            return items.Skip(1).Aggregate(items.First().DrawingSpaceBounds(frame), (bounds, item) => Rect.Union(bounds, item.DrawingSpaceBounds(frame)));
        }

        /// <summary>
        /// The four squares lie just outside the corners, in this order: top-left, bottom-left,
        /// bottom-right, top-right. For bounds (100,50,200,80) they start at (88,38), (88,130),
        /// (300,130) and (300,38).
        /// </summary>
        static Rect[] HandlesForBounds(Rect bounds)
        {
            return new Rect[]
            {
                new Rect(bounds.X - ResizeHandleSize, bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize),
                new Rect(bounds.X - ResizeHandleSize, bounds.Bottom            , ResizeHandleSize, ResizeHandleSize),
                new Rect(bounds.Right               , bounds.Bottom            , ResizeHandleSize, ResizeHandleSize),
                new Rect(bounds.Right               , bounds.Y - ResizeHandleSize, ResizeHandleSize, ResizeHandleSize)
            };
        }

        /// <summary>
        /// Returns the corner opposite the handle with the same index from HandlesForBounds, so
        /// handle 0, at top-left, gives BottomRight. Any other index falls back to TopLeft.
        /// </summary>
        static Point AnchorForHandle(Rect bounds, int handle)
        {
            switch (handle)
            {
                case 0: return bounds.BottomRight;
                case 1: return bounds.TopRight;
                case 2: return bounds.TopLeft;
                case 3: return bounds.BottomLeft;
                default: return bounds.TopLeft;
            }
        }

        /// <summary>
        /// Each object's handle points are in its local space. They pass through its key-frame
        /// matrix and then the screen matrix, and are centred in a square. For example, a handle at
        /// screen (200,150) gives Rect (194,144,12,12).
        /// </summary>
        static IEnumerable<Rect> VertexHandles(IEnumerable<DrawingObject> objects, Matrix drawingToScreen, int frame)
        {
            foreach(var o in objects)
            {
                var matrix = o.GetKeyFrame(frame).GetMatrix();
                var handles = o.Handles();
                foreach(var h in handles)
                {
                    var handleScreen = Point.Multiply(Point.Multiply(h, matrix), drawingToScreen);
                    yield return new Rect(handleScreen.X - (VertexHandleSize / 2), handleScreen.Y - (VertexHandleSize / 2), VertexHandleSize, VertexHandleSize);
                }
            }
        }

        /// <summary>
        /// Turns the integer size into doubles, so the divisions below are floating-point and not
        /// integer division.
        /// </summary>
        static Size ToWPF(System.Drawing.Size size)
        {
            return new Size(size.Width,size.Height);
        }

        /// <summary>
        /// Screen height maps onto -1..1 and width onto -ratio..ratio. For a 1920×1080 target,
        /// ratio is about 1.778 and height is 540, so pixel (960,540) becomes (0,0). A zero render
        /// height makes both the ratio and the scale infinite.
        /// </summary>
        public static Matrix ScreenToDrawing(Project project)
        {
            var renderSize = ToWPF(project.GetRenderTargetSize());

            var ratio = renderSize.Width / renderSize.Height;
            var verticalExtent = 1.0;
            var height = renderSize.Height / 2;

            var matrix = new Matrix();
            
            // WPF Matrix appends each operation, so scaling happens before the shift. Swapping the
            // two lines would scale the offset as well.
            matrix.Scale(1.0 / height, 1.0 / height);
            matrix.Translate(-ratio, -verticalExtent);

            return matrix;
        }

        /// <summary>
        /// The exact inverse of ScreenToDrawing: shift by (ratio, 1), then scale by half the
        /// height. With 1920×1080, drawing (0,0) lands on (960,540) and (-ratio,-1) lands on (0,0).
        /// </summary>
        public static Matrix DrawingToScreen(Project project)
        {
            var renderSize = ToWPF(project.GetRenderTargetSize());

            var ratio = renderSize.Width / renderSize.Height;
            var verticalExtent = 1.0;            
            var height = renderSize.Height / 2;

            var matrix = new Matrix();
            matrix.Translate(ratio, verticalExtent);
            matrix.Scale(height, height);

            return matrix;
        }

        /// <summary>
        /// The sender must be an IInputElement, and the point is in its coordinate space.
        /// </summary>
        static Point MouseEventToPoint(object arg)
        {
            var e = arg as EventParameters;
            return ((e.EventArgs as MouseEventArgs).GetPosition((IInputElement)e.Sender));
        }        
    }
}
