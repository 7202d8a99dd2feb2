/*
 * State while a polygon is open. It holds the path that each press either extends or closes.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStatePolygonDrawing : DrawingEditorState
    {
        public PathObject Shape { get; private set; }

        public DrawingStatePolygonDrawing(PathObject Shape)
        {
            this.Shape = Shape;
        }
    }
}
