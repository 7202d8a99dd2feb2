/*
 * Describes a Bezier path segment by two control points plus the inherited end point, and copies
 * all three.
 */
using System.Windows;

namespace DraviDor.Model
{
	public class BezierPathSegment : DrawingPathSegment
	{
		public Point Control1 { get; set; }
		public Point Control2 { get; set; }
		
		public override DrawingPathSegment Copy()
		{
			return new BezierPathSegment { EndPoint = EndPoint, Control1 = Control1, Control2 = Control2 };
		}
	}
}
