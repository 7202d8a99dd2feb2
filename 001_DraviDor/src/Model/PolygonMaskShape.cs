/*
 * A mask region given as a list of polygon vertices, each of which is also an editing handle, with
 * bounds, transforms and hit tests all computed from those vertices.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
    public class PolygonMaskShape : MaskShape
    {
        public List<Point> Points
        {
            get;
            private set;
        }

        public PolygonMaskShape()
        {
            this.Points = new List<Point>();
        }

        public override MaskShape Clone()
        {
            // ToList gives the clone its own list, so later edits to either shape don't reach the
            // other.
            return new PolygonMaskShape { Points = this.Points.ToList() };
        }

        public override Rect Bounds()
        {
            // With no points, Min and Max throw InvalidOperationException, so Bounds needs at
            // least one vertex.
            var left = Points.Select(p => p.X).Min();
            var right = Points.Select(p => p.X).Max();
            var top = Points.Select(p => p.Y).Min();
            var bottom = Points.Select(p=>p.Y).Max();

            return new Rect(left, top, right - left, bottom - top);
        }

        public override void Transform(Matrix matrix)
        {
            // Replaces the list with a new one, so a list obtained earlier from Points won't see
            // the change.
            Points = Points.Select(x => Point.Multiply(x, matrix)).ToList();
        }

        public override bool HitTest(Point point)
        {
            if (Points.Count == 0)
            {
                return false;
            }

            var figure = new PathFigure();
            figure.StartPoint = this.Points[0];

            for(int i = 1; i < Points.Count; i++)
            {
                figure.Segments.Add(new LineSegment(Points[i], false));
            }

            figure.IsClosed = true;

            var geometry = new PathGeometry { Figures = { figure } };
            return geometry.FillContains(point, 0.0, ToleranceType.Absolute);
        }

        public override IEnumerable<Point> Handles()
        {
            return this.Points.ToList();
        }

        public override void MoveHandle(int handleIndex, Vector offset)
        {
            // handleIndex is the vertex index; an index outside the list throws from the List
            // indexer.
            this.Points[handleIndex] += offset;
        }
    }
}
