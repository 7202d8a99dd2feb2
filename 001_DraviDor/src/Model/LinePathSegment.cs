/*
 * A straight path segment; Copy returns a new segment with the same end point.
 */
using System.Windows;

namespace DraviDor.Model
{
	//---------------------
	// Path type segments
	//---------------------
	public class LinePathSegment : DrawingPathSegment
	{
        public override DrawingPathSegment Copy()
        {
            return new LinePathSegment() { EndPoint = EndPoint };
        }
    }
}
