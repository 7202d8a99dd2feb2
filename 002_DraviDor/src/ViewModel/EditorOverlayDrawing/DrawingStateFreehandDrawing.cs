/*
 * State while a freehand stroke is in progress, holding the path that each mouse move extends by a
 * segment.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateFreehandDrawing : DrawingEditorState
    {
        public PathObject Shape { get; private set; }

        public DrawingStateFreehandDrawing(PathObject Shape)
        {
            this.Shape = Shape;
        }
    }
}
