/*
 * Maps the unit square onto the drawing-space box between two screen points. Rect normalizes its
 * corners, so dragging up or left still yields a positive width and height.
 */
using DraviDor.Model;
using System.Windows;
using System.Windows.Media;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public static class DrawingHelpers
    {
        public static Matrix TransformForPoints(Point startPoint, Point currentPoint, Matrix screenToDrawing)
        {
            var transStart = Point.Multiply(startPoint, screenToDrawing);
            var transCurrent = Point.Multiply(currentPoint, screenToDrawing);

            var rect = new Rect(transStart, transCurrent);

            Matrix m = new System.Windows.Media.Matrix();

            // Scaling comes before translating. For example, a start of (10,10) and a current
            // point of (40,30) scale by (30,20) and then move to (10,10).
            m.Scale(rect.Width, rect.Height);
            m.Translate(rect.X, rect.Y);

            return m;
        }
    }
}
