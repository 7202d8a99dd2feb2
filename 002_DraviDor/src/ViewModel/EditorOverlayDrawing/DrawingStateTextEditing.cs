/*
 * State while a text object is edited, holding that object and the caret index within its text.
 */
using DraviDor.Model;
using System.Windows;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class DrawingStateTextEditing : DrawingEditorState
    {
        public TextObject Shape { get; private set; }
        public int CaretPosition { get; private set; }

        public DrawingStateTextEditing(TextObject Shape, int CaretPosition)
        {
            this.Shape = Shape;
            this.CaretPosition = CaretPosition;
        }
    }
}
