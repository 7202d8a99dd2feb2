/*
 * Stores a 2D transform as position, scale, rotation and skew, and builds a WPF matrix from these
 * values. It can also be created from a matrix through AffineDecomposition, and two keyframes can
 * be blended linearly.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.Model
{
    [Serializable]
    public struct DrawingKeyFrame
    {
        public Vector Position { get; set; }
        public double Rotation { get; set; }
        public double Skew { get; set; }
        public Vector Scale { get; set; }

        /// <summary>
        /// Zero offset, unit scale and no rotation or skew produce the identity matrix.
        /// </summary>
        public static DrawingKeyFrame Identity { get { return new DrawingKeyFrame(new Vector(0, 0), new Vector(1, 1), 0, 0); } }
        
        public DrawingKeyFrame(Vector position, Vector scale, double rotation, double skew)
            : this()
        {
            Position = position;
            Scale = scale;
            Rotation = rotation;
            Skew = skew;
        }
        
        public DrawingKeyFrame(Matrix matrix)
            : this()
        {
            var affine = AffineDecomposition.Decompose(matrix);
            Position = affine.Translation;
            Rotation = affine.Rotation;
            Scale = affine.Scale;
            Skew = affine.Skew;
        }
        
        private static Matrix BuildSkewMatrix(double shearX)
        {
        	// Converts degrees to radians; the matrix maps (x, y) to (x + y·sin, y·cos), which
        	// tilts the y axis while keeping it at unit length, and 0 gives the identity.
        	double radians = shearX * Math.PI / 180.0;
		    return new Matrix(1, 0, Math.Sin(radians), Math.Cos(radians), 0, 0);
        }

        public Matrix GetMatrix()
        {
            // A default Matrix is the identity, and each call appends, so points are scaled, then
            // skewed, rotated (in degrees) and translated last.
            Matrix m = new Matrix();
            m.Scale(Scale.X, Scale.Y);
        	m.Append(BuildSkewMatrix(Skew));
        	m.Rotate(Rotation);
            m.Translate(Position.X, Position.Y);
            return m;
        }

        /// <summary>
        /// Each component is blended as start + (end − start)·t, with t unclamped. Rotation is
        /// blended numerically, so going from 350 to 10 at t = 0.5 gives 180, not 0.
        /// </summary>
        public static DrawingKeyFrame Interpolate(DrawingKeyFrame frame1, DrawingKeyFrame frame2, double t)
        {
            return new DrawingKeyFrame(Interp(frame1.Position, frame2.Position, t),
                                        Interp(frame1.Scale, frame2.Scale, t),
                                        Interp(frame1.Rotation, frame2.Rotation, t),
                                        Interp(frame1.Skew, frame2.Skew, t));
        }

        private static double Interp(double start, double end, double t)
        {
            return start + (end - start) * t;
        }

        private static Vector Interp(Vector start, Vector end, double t)
        {
            return start + (end - start) * t;
        }
    }
}
