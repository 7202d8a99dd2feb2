using DraviDor.Model;
using System.Windows;
using System.Windows.Input;

namespace DraviDor.ViewModel.EditorOverlayDrawing
{
    /// <summary>
    /// Base class that handles input for an editor state.
    /// it functions as a statemachine, each call may return
    /// a new DrawingEditorState, to transition it.
    /// </summary>
    public abstract class StateHandler<T> : IStateHandler where T : DrawingEditorState
    {
        /// <summary>
        /// The state is never mutated here. A transition returns a replacement state instead.
        /// </summary>
        protected T CurrentState { get; private set; }
        protected readonly StateContext context;

        public StateHandler(T currentState, StateContext context)
        {
            this.CurrentState = currentState;
            this.context = context;
        }

        /// <summary>
        /// The defaults return CurrentState, meaning the event leaves the state unchanged.
        /// </summary>
        public virtual DrawingEditorState MouseDown(Point point)
        {
            return CurrentState;
        }

        public virtual DrawingEditorState MouseUp(Point point)
        {
            return CurrentState;
        }

        public virtual DrawingEditorState MouseMove(Point point)
        {
            return CurrentState;
        }

        /// <summary>
        /// Keyboard and text input use the same rule: a handler that does not override them ignores
        /// them.
        /// </summary>
        public virtual DrawingEditorState KeyDown(Key key)
        {
            return CurrentState;
        }

        public virtual DrawingEditorState TextInput(string text)
        {
            return CurrentState;
        }
    }
}
