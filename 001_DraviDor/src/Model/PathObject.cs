/*
 * Represents an editable shape as a start point plus a list of line and Bezier segments, and maps
 * them onto editing handles and WPF geometry. Handles flattens the segments into a list of points,
 * and MoveHandle walks the segments with the same counting, so an index taken from Handles reaches
 * the same point. A closed path's final segment ends at StartPoint, so it yields no handle of its
 * own and is dragged along when the start moves. Hit testing and bounds both rebuild a
 * PathGeometry from the segments on every call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
    public class PathObject : DrawingObject
    {
        /// <summary>
        /// When true, the last segment is expected to end at StartPoint, and both Handles and
        /// MoveHandle rely on this.
        /// </summary>
        public bool IsClosed
        {
            get; set;
        }

        public Point StartPoint
        {
            get;
            set;
        }

        /// <summary>
        /// The setter is private, so callers edit this list in place rather than replace it.
        /// </summary>
        public List<DrawingPathSegment> Segments
        {
            get;
            private set;
        }

        public PathObject()
        {
            Segments = new List<DrawingPathSegment>();
            IsClosed = false;
        }

        public override DrawingObject Copy()
        {
            var newObject = new PathObject();
            // Base members go through CopyMembers, and segments are copied one by one so the new
            // path shares no segment objects with this one.
            CopyMembers(newObject);
            newObject.IsClosed = this.IsClosed;
            newObject.StartPoint = this.StartPoint;
            foreach(var segment in this.Segments)
            {
                newObject.Segments.Add(segment.Copy());
            }
            return newObject;
        }

        /// <summary>
        /// Builds a closed unit square from (0,0) through (1,0), (1,1) and (0,1) back to the start;
        /// its four handles are the four corners, since the closing segment gives none.
        /// </summary>
        public static PathObject CreateRectangle()
        {
            var newObject = new PathObject();
            newObject.StartPoint = new Point(0, 0);
            newObject.Segments.Add(new LinePathSegment { EndPoint = new Point(1, 0) });
            newObject.Segments.Add(new LinePathSegment { EndPoint = new Point(1, 1) });
            newObject.Segments.Add(new LinePathSegment { EndPoint = new Point(0, 1) });
            newObject.Segments.Add(new LinePathSegment { EndPoint = newObject.StartPoint });
            newObject.IsClosed = true;
            return newObject;
        }

        public override IList<Point> Handles()
        {
            return DoGetHandles().ToList();
        }

        private IEnumerable<Point> DoGetHandles()
        {
            // Handle 0 is always the start point, even when there are no segments.
            yield return this.StartPoint;

            if (this.Segments.Count > 0)
            {
                // Omit the last segment if it's a closed shape.
                var segments = IsClosed ? this.Segments.Take(Segments.Count - 1) : this.Segments;

                // Segments of any other type yield no handle, and MoveHandle skips them too, so
                // the indexes stay aligned. Example: an open [Line, Bezier, Line] gives handle 0
                // start, 1 line end, 2 to 4 Control1, Control2 and end, and 5 the last line end.
                foreach (var segment in segments)
                {
                    if (segment is LinePathSegment)
                    {
                        yield return segment.EndPoint;
                    }
                    else if (segment is BezierPathSegment)
                    {
                        var bezier = (segment as BezierPathSegment);
                        yield return bezier.Control1;
                        yield return bezier.Control2;
                        yield return bezier.EndPoint;
                    }
                }
            }
        }

        public override void MoveHandle(int handleIndex, Vector offset)
        {
            if (handleIndex == 0)
            {
                // Moving the start of a closed path also moves the last segment's end, which keeps
                // the shape closed.
                this.StartPoint += offset;

                if (IsClosed && Segments.Count > 0)
                {
                    this.Segments[this.Segments.Count - 1].EndPoint = this.StartPoint;
                }
            }
            else
            {
                // firstHandleIndex is the index of the first handle of the current segment; for handles 1, 2,
                // 3 on a Bezier first segment, relative is 0, 1, 2.
                var firstHandleIndex = 1;
                // Example with [Line, Bezier, Line] and handleIndex 3: the line covers index 1
                // only, so firstHandleIndex becomes 2; the Bezier covers 2 to 4, so relative is 1
                // and Control2 moves. An index past the last handle matches no segment, and
                // nothing moves.
                foreach(var segment in Segments)
                {
                    if(segment is LinePathSegment)
                    {
                        if(handleIndex < firstHandleIndex + 1)
                        {
                            segment.EndPoint += offset;
                            // The break here and the returns below end the search once the one
                            // matching point has moved.
                            break;
                        }
                        firstHandleIndex += 1;
                    }
                    else if(segment is BezierPathSegment)
                    {
                        var bezier = segment as BezierPathSegment;
                        if (handleIndex < firstHandleIndex + 3)
                        {
                            var relative = handleIndex - firstHandleIndex;
                            switch (relative)
                            {
                                case 0:
                                    bezier.Control1 += offset;
                                    return;
                                case 1:
                                    bezier.Control2 += offset;
                                    return;
                                case 2:
                                    bezier.EndPoint += offset;
                                    return;
                            }
                        }
                        firstHandleIndex += 3;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the shape as a WPF PathGeometry; segments are added unstroked because this
        /// geometry is used only for fill tests and bounds.
        /// </summary>
        private Geometry ToGeometry()
        {
            var figure = new PathFigure();
            figure.StartPoint = this.StartPoint;
            foreach (var segment in Segments)
            {
                if (segment is LinePathSegment)
                {
                    figure.Segments.Add(new LineSegment(segment.EndPoint, false));
                }
                else if (segment is BezierPathSegment)
                {
                    var bezier = (segment as BezierPathSegment);
                    figure.Segments.Add(new BezierSegment(bezier.Control1, bezier.Control2, bezier.EndPoint, false));
                }
            }
            // The figure is closed whatever IsClosed says, so an open path is still treated as the
            // region its outline encloses.
            figure.IsClosed = true;

            return new PathGeometry { Figures = { figure } };
        }

        protected override bool HitTestObjectSpace(Point point)
        {
            var geometry = ToGeometry();
            // The point must already be in object space, and zero tolerance means only the exact
            // filled area counts.
            return geometry.FillContains(point, 0.0, ToleranceType.Absolute);
        }

        public override Rect DrawingSpaceBounds(int frame)
        {
            var geometry = ToGeometry();
            // The key frame for the given frame supplies the matrix from object space to drawing
            // space, and the bounds are those of the transformed geometry.
            var transform = GetKeyFrame(frame).GetMatrix();
            geometry.Transform = new MatrixTransform(transform);
            return geometry.Bounds;
        }
    }
}
