using System.Collections.Generic;
using DraviDor.Model;
using Xunit;

namespace DraviDor.Tests
{
    public class CommandBufferTests
    {
        [Fact]
        public void UndoAndRedoActOnAWholeBlockInOrder()
        {
            var buffer = new CommandBuffer();
            var items = new List<string>();
            buffer.Apply(() => items.Add("x"), () => items.Remove("x"));
            buffer.BeginBlock();
            buffer.Apply(() => items.Add("a"), () => items.RemoveAt(items.Count - 1));
            buffer.Apply(() => items.Add("b"), () => items.RemoveAt(items.Count - 1));
            buffer.EndBlock();

            // One Undo reverts the whole block, b and then a, and leaves x in place.
            buffer.Undo();
            Assert.Equal(new[] { "x" }, items);
            Assert.True(buffer.CanRedo);

            buffer.Redo();
            Assert.Equal(new[] { "x", "a", "b" }, items);

            buffer.Undo();
            // A new command after an undo drops what could have been redone.
            buffer.Apply(() => items.Add("c"), () => items.Remove("c"));
            Assert.False(buffer.CanRedo);
        }

        [Fact]
        public void AppendedCommandsWithTheSameTagUndoAsOneStep()
        {
            var buffer = new CommandBuffer();
            var value = 0;
            buffer.ApplyAppended(() => value = 1, () => value = 0, "move");
            buffer.ApplyAppended(() => value = 2, () => value = 1, "move");
            buffer.ApplyAppended(() => value = 3, () => value = 2, "scale");

            // Only the "scale" step is undone here: value goes from 3 back to 2.
            buffer.Undo();
            Assert.Equal(2, value);
            // Both "move" commands undo as one step, in reverse order: 2 to 1 to 0.
            buffer.Undo();
            Assert.Equal(0, value);
            Assert.False(buffer.CanUndo);
        }
    }
}
