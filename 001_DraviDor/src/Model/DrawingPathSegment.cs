/*
 * Base for one segment of a drawing path, holding the point it ends at; each subclass supplies its
 * own Copy.
 */
using System.Windows;

namespace DraviDor.Model
{
    public abstract class DrawingPathSegment
    {
        public Point EndPoint { get; set; }

        protected DrawingPathSegment()
        {
        }

        public abstract DrawingPathSegment Copy();
    }
}
