/*
 * Keeps undo and redo stacks of command blocks, where a block is a group of commands undone and
 * redone as one step. Apply runs a command at once and clears the redo stack. It then either
 * pushes the command as a new single-command block or adds it to the block opened by BeginBlock or
 * AppendBlock, until EndBlock closes that block. ApplyAppended joins the top block when its last
 * command has the same string tag, which merges repeated edits into one undo step. BufferChanged
 * fires after every apply, undo, redo and clear.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Reactive.Subjects;
using DraviDor.ReactiveModel;


namespace DraviDor.Model
{
    /// <summary>
    /// Undo is expected to reverse exactly what Apply did, since the buffer calls them alternately
    /// on the same instance.
    /// </summary>
    public abstract class Command
    {
        public abstract void Apply();
        public abstract void Undo();
    }

    public class CommandBuffer
    {
        /// <summary>
        /// HashTag lets BeginBlock(int) reopen the top block instead of starting a new one when the
        /// tags match.
        /// </summary>
        private class CommandBlock
        {
            public int HashTag { get; set; }
            
            private List<Command> subCommands = new List<Command>();
            public IList<Command> SubCommands { get { return subCommands; } }

            public void ApplyAll()
            {
                foreach (var command in subCommands)
                    command.Apply();
            }

            public void UndoAll()
            {
                // Runs in reverse order, so for commands A then B, B is undone before A.
                for (int i = subCommands.Count - 1; i >= 0; i--)
                    subCommands[i].Undo();
            }
        }

        private Stack<CommandBlock> undoBuffer = new Stack<CommandBlock>();
        private Stack<CommandBlock> redoBuffer = new Stack<CommandBlock>();
        private Subject<Unit> bufferChanged = new Subject<Unit>();
        /// <summary>
        /// While this is null, every Apply gets a block of its own.
        /// </summary>
        private CommandBlock currentBlock = null;

        public IObservable<Unit> BufferChanged { get { return bufferChanged; } }

        public bool CanUndo { get { return undoBuffer.Count > 0; } }
        public bool CanRedo { get { return redoBuffer.Count > 0; } }

        public void Apply(Action applyAction, Action undoAction)
        {
            Apply(new DelegateCommand(applyAction, undoAction));
        }
        
        /// <summary>
        /// Adds a no-op untagged command to the top block and closes it, so Peek then returns that
        /// command and the next tagged ApplyAppended starts a new block. Like any Apply, it also
        /// clears the redo stack.
        /// </summary>
        public void ForceBlockBreak()
        {
        	AppendBlock();
        	Apply(() => {}, () => {});
        	EndBlock();
        }

        public void ApplyAppended(Action applyAction, Action undoAction, string tag)
        {
            ApplyAppended(applyAction, undoAction, tag, false);
        }

        public void ApplyAppended(Action applyAction, Action undoAction, string tag, bool forceAppend)
        {
            // && binds tighter than ||, so this reads as (same tag as the last command) or
            // forceAppend; a tag of "" also matches untagged DelegateCommands.
            bool shouldAppend = (Peek() is DelegateCommand) && (((DelegateCommand)Peek()).StringTag == tag) ||
                                forceAppend;
            if (shouldAppend)
                AppendBlock();
            Apply(new DelegateCommand(applyAction, undoAction, tag));
            // Closing the block again keeps later plain Apply calls from joining it.
            if (shouldAppend)
                EndBlock();
        }

        public void Clear()
        {
            undoBuffer.Clear();
            redoBuffer.Clear();
            bufferChanged.OnNext(Unit.unit);
        }

        public Command Peek()
        {
            // Returns null when nothing can be undone or when the top block was opened but holds
            // no command yet.
            if (undoBuffer.Count == 0)
                return null;
            var block = undoBuffer.Peek();
            if (block.SubCommands.Count == 0)
                return null;
            return block.SubCommands[block.SubCommands.Count - 1];
        }

        public void BeginBlock(int hashTag)
        {
            // A matching hash reopens the top block; otherwise a new tagged block is pushed, even
            // if no command follows.
            if (undoBuffer.Count != 0 && undoBuffer.Peek().HashTag == hashTag)
                AppendBlock();
            else
            {
                currentBlock = new CommandBlock { HashTag = hashTag };
                undoBuffer.Push(currentBlock);
            }
        }

        public void BeginBlock()
        {
            currentBlock = new CommandBlock();
            undoBuffer.Push(currentBlock);
        }

        public void AppendBlock()
        {
            // With an empty undo stack, a fresh block is started instead.
            if (undoBuffer.Count == 0)
                BeginBlock();
            else
                currentBlock = undoBuffer.Peek();
        }

        public void EndBlock()
        {
            currentBlock = null;
        }
        
        public void Apply(Command command)
        {
        	redoBuffer.Clear();
            // The command runs before it is recorded, so if it throws, nothing is pushed.
            command.Apply();
            if (currentBlock == null)
            {
                var block = new CommandBlock();
                block.SubCommands.Add(command);
                undoBuffer.Push(block);
            } 
			else
				currentBlock.SubCommands.Add(command);
            
            bufferChanged.OnNext(Unit.unit);
        }

        public void Undo()
        {
            if (!CanUndo)
                return;
            // Closing the open block first stops later commands from being added to a block that
            // now sits on the redo stack.
            EndBlock();
            var block = undoBuffer.Pop();
            block.UndoAll();
            redoBuffer.Push(block);
            bufferChanged.OnNext(Unit.unit);
        }

        public void Redo()
        {
            if (!CanRedo)
                return;
            // Closed for the same reason as in Undo before the block moves back to the undo stack.
            EndBlock();
            var block = redoBuffer.Pop();
            block.ApplyAll();
            undoBuffer.Push(block);
            bufferChanged.OnNext(Unit.unit);
        }
    }

    /// <summary>
    /// Runs a pair of actions, skipping any that is null; StringTag is the value ApplyAppended
    /// compares.
    /// </summary>
    public class DelegateCommand : Command
    {
        public int HashTag { get; set; }
        public string StringTag { get; private set; }
        private Action applyAction;
        private Action undoAction;
        public DelegateCommand(Action applyAction, Action undoAction)
            : this(applyAction, undoAction, "")
        {
        }
        public DelegateCommand(Action applyAction, Action undoAction, string stringTag)
        {
            this.applyAction = applyAction;
            this.undoAction = undoAction;
            this.StringTag = stringTag;
        }
        public override void Apply()
        {
            if (applyAction != null)
                applyAction();
        }
        public override void Undo()
        {
            if (undoAction != null)
                undoAction();
        }
    }
}
