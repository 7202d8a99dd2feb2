/*
 * Mouse, key and text inputs each return a DrawingEditorState, so the overlay editor can move
 * between states on every event.
 */
using System.Windows;
using System.Windows.Input;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public interface IStateHandler
    {
        DrawingEditorState MouseDown(Point point);
        DrawingEditorState MouseUp(Point point);
        DrawingEditorState MouseMove(Point point);
        DrawingEditorState KeyDown(Key key);
        DrawingEditorState TextInput(string text);
    }
}
