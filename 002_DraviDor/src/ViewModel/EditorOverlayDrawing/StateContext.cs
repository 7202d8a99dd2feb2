/*
 * Bundles what each state handler receives for an input event. It holds the project, track and
 * frame being edited, the commands object used to change them, and callbacks from its creator for
 * the frame's objects, the screen-to-drawing matrix, selection bounds and handle geometry. The
 * fields are readonly, but each callback can return fresh values on every call.
 */
using DraviDor.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class StateContext
    {
        public readonly Project project;
        public readonly DrawingTrack track;
        public readonly int frame;
        public readonly Func<IEnumerable<DrawingObject>> objectsForFrame;
        /// <summary>
        /// This is a function rather than a stored matrix, so every call yields the current
        /// mapping. Handlers call it per use and invert their own copy when they need
        /// drawing-to-screen.
        /// </summary>
        public readonly Func<Matrix> screenToDrawing;

        /// <summary>
        /// Returns the selection's bounds in screen space, since handlers test handle rectangles
        /// against raw screen points and build screen-space anchors from them.
        /// </summary>
        public readonly Func<IEnumerable<DrawingObject>, Rect> bounds;
        /// <summary>
        /// The position of each handle in the returned array identifies it, and the selected-items
        /// handler passes that index to anchorForHandle.
        /// </summary>
        public readonly Func<Rect, Rect[]> handlesForBounds;
        public readonly Func<Rect, int, Point> anchorForHandle;
        public readonly Func<IEnumerable<DrawingObject>, IList<Rect>> vertexHandles;

        /// <summary>
        /// Handlers add objects, set transforms, append segments and close paths through this
        /// object.
        /// </summary>
        public readonly AppCommands commands;

        public StateContext(
            Project project,
            DrawingTrack track,
            int frame,
            Func<IEnumerable<DrawingObject>> objectsForFrame,
            Func<Matrix> screenToDrawing,
            Func<IEnumerable<DrawingObject>, Rect> bounds,
            Func<Rect, Rect[]> handlesForBounds,
            Func<Rect, int, Point> anchorForHandle,
            Func<IEnumerable<DrawingObject>, IList<Rect>> vertexHandles,
            AppCommands commands)
        {
            this.project = project;
            this.track = track;
            this.frame = frame;
            this.objectsForFrame = objectsForFrame;
            this.screenToDrawing = screenToDrawing;

            this.bounds = bounds;
            this.handlesForBounds = handlesForBounds;
            this.anchorForHandle = anchorForHandle;
            this.vertexHandles = vertexHandles;

            this.commands = commands;
        }
    }
}
