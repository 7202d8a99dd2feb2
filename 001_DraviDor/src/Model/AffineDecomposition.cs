using System;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
	/// <summary>
	/// Splits a matrix built as DrawingKeyFrame.GetMatrix does (scale, then skew, then rotation,
	/// then translation) back into those parts. Angles are in degrees.
	/// </summary>
	public static class AffineDecomposition
	{
		public class Parts
		{
			public Vector Translation { get; set; }
			public double Rotation { get; set; }
			public Vector Scale { get; set; }
			public double Skew { get; set; }
		}

		public static Parts Decompose(Matrix matrix)
		{
			// The first row is scale.X times the rotation's first row; the second is scale.Y times
			// (sin, cos) of skew minus rotation. A mirrored matrix puts the sign on scale.Y.
			double scaleX = Math.Sqrt(matrix.M11 * matrix.M11 + matrix.M12 * matrix.M12);
			double rotation = Math.Atan2(matrix.M12, matrix.M11);
			double scaleY = Math.Sqrt(matrix.M21 * matrix.M21 + matrix.M22 * matrix.M22);
			double sign = matrix.Determinant < 0 ? -1 : 1;
			double skewMinusRotation = Math.Atan2(sign * matrix.M21, sign * matrix.M22);
			double skew = Math.IEEERemainder(skewMinusRotation + rotation, 2 * Math.PI);

			return new Parts
			{
				Translation = new Vector(matrix.OffsetX, matrix.OffsetY),
				Rotation = rotation * 180.0 / Math.PI,
				Scale = new Vector(scaleX, sign * scaleY),
				Skew = skew * 180.0 / Math.PI,
			};
		}
	}
}
