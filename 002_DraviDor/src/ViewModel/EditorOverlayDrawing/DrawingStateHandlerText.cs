/*
 * Handles input for two text-tool states of the drawing editor. Each handler takes the current
 * state and a shared context and returns the next state. Both mouse-down handlers map the screen
 * point into drawing coordinates and find the first text object on the current frame whose caret
 * hit test succeeds. They then either start editing it at the returned caret index or add an empty
 * text object at that point. While editing, typed text and editing keys rewrite the text through
 * the context's commands and return a new editing state with the moved caret.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DraviDor.Model;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    public class TextEditingStateHandler : StateHandler<DrawingStateTextEditing>
    {
        public TextEditingStateHandler(DrawingStateTextEditing currentState, StateContext context)
            : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            // Applies the screen-to-drawing matrix, so hit tests and new objects use drawing
            // coordinates.
            Point p = Point.Multiply(point, context.screenToDrawing());

            // CaretHitTest yields (hit, caretIndex); only hits are kept, and the first in
            // objectsForFrame order wins, or null if none.
            var item = (from x in context.objectsForFrame().OfType<TextObject>()
                        let test = x.CaretHitTest(p, context.frame)
                        where test.Item1
                        select new Tuple<TextObject, Tuple<bool, int>>(x, test)).FirstOrDefault();

            if (item != null)
            {
                return new DrawingStateTextEditing(item.Item1, item.Item2.Item2);
            }
            else
            {
                // Template values are applied before Text is set, so a new object always starts
                // empty with the caret at 0.
                TextObject text = new TextObject();
                context.commands.SetTemplateValues(context.project, text);
                text.Text = "";
                context.commands.AddTextObjectAt(context.project, text, context.track, context.frame, p);
                return new DrawingStateTextEditing(text, 0);
            }
        }

        public override DrawingEditorState TextInput(string text)
        {
            // Inserts at the caret and moves it past the insertion; for example, "abc" with the
            // caret at 1 and input "XY" gives "aXYbc" with the caret at 3.
            string newText = CurrentState.Shape.Text.Insert(CurrentState.CaretPosition, text);
            context.commands.DrawingSetText(CurrentState.Shape, newText, context.track, context.project);
            return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition + text.Length);
        }

        public override DrawingEditorState KeyDown(Key key)
        {
            switch (key)
            {
                case Key.Back:
                    // Backspace removes the character before the caret; for example, "abc" with
                    // the caret at 2 becomes "ac" with the caret at 1. At 0 nothing changes.
                    if (CurrentState.CaretPosition > 0)
                    {
                        string newText = CurrentState.Shape.Text.Remove(CurrentState.CaretPosition - 1, 1);
                        context.commands.DrawingSetText(CurrentState.Shape, newText, context.track, context.project);
                        return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition - 1);
                    }
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);

                case Key.Delete:
                    // Delete removes the character at the caret and leaves the caret in place; at
                    // the end of the text nothing changes.
                    if (CurrentState.CaretPosition < CurrentState.Shape.Text.Length)
                    {
                        string newText = CurrentState.Shape.Text.Remove(CurrentState.CaretPosition, 1);
                        context.commands.DrawingSetText(CurrentState.Shape, newText, context.track, context.project);
                        return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);
                    }
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);

                // Left and Right keep the caret within 0 to Text.Length.
                case Key.Left:
                    if (CurrentState.CaretPosition > 0)
                    {
                        return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition - 1);
                    }
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);

                case Key.Right:
                    if (CurrentState.CaretPosition < CurrentState.Shape.Text.Length)
                    {
                        return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition + 1);
                    }
                    return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.CaretPosition);

                case Key.Home:
                    {
                        return new DrawingStateTextEditing(CurrentState.Shape, 0);
                    };
                case Key.End:
                    {
                        return new DrawingStateTextEditing(CurrentState.Shape, CurrentState.Shape.Text.Length);
                    };

                // Up leaves the switch and returns the current state unchanged, as any unlisted
                // key does.
                case Key.Up:

                    break;
            }
            return CurrentState;
        }
    }

    /// <summary>
    /// The idle text-tool state; its mouse-down logic matches the editing handler's, so any click
    /// starts editing either an existing or a new text object.
    /// </summary>
    public class TextStateHandler : StateHandler<DrawingStateText>
    {

        public TextStateHandler(DrawingStateText currentState, StateContext context)
            : base(currentState, context)
        {
        }

        public override DrawingEditorState MouseDown(Point point)
        {
            Point p = Point.Multiply(point, context.screenToDrawing());
            var item = (from x in context.objectsForFrame().OfType<TextObject>() 
                        let test = x.CaretHitTest(p, context.frame) 
                        where test.Item1 
                        select new Tuple<TextObject, Tuple<bool, int>>(x, test)).FirstOrDefault();

            if (item != null)
            {
                return new DrawingStateTextEditing(item.Item1, item.Item2.Item2);
            }
            else
            {
                TextObject text = new TextObject();
                context.commands.SetTemplateValues(context.project, text);
                text.Text = "";
                context.commands.AddTextObjectAt(context.project, text, context.track, context.frame, p);
                return new DrawingStateTextEditing(text, 0);
            }
        }
    }
}
