/*
 * An ellipse drawing object, defined as the circle inside the unit square and placed by each key
 * frame's matrix; it exposes no handles, and MoveHandle does nothing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
	public class EllipseObject : DrawingObject
	{
		public static readonly Rect BoundingRect = new Rect(0, 0, 1, 1);

		protected override bool HitTestObjectSpace(System.Windows.Point point)
		{
			// Inside when within 0.5 of the centre (0.5, 0.5), including the edge.
			return (point - new Point(0.5, 0.5)).Length <= 0.5;
		}

		public override System.Windows.Rect DrawingSpaceBounds(int frame)
		{
			return Rect.Transform(BoundingRect, GetKeyFrame(frame).GetMatrix());
		}

		public override IList<Point> Handles()
		{
			return new List<Point>();
		}

		public override void MoveHandle(int handleIndex, Vector offset)
		{
		}

		public override DrawingObject Copy()
		{
			var result = new EllipseObject();
			CopyMembers(result);
			return result;
		}
	}
}
