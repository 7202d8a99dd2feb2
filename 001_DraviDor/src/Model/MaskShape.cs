/*
 * Abstract editable mask shape: subclasses supply copying, hit testing, bounds, matrix transforms
 * and draggable handles addressed by index.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
	public abstract class MaskShape
	{
		public abstract MaskShape Clone();

		public abstract bool HitTest(Point point);
		public abstract Rect Bounds();
		public abstract void Transform(Matrix matrix);

		public abstract IEnumerable<Point> Handles();
		public abstract void MoveHandle(int handleIndex, Vector offset);
	}
}
