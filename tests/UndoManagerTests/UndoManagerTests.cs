/*
 * Drives the undo manager with small commands that add to and remove from a shared list of
 * strings, so each execute, undo and redo shows in the list's contents. Covers a grouped step, the
 * StateChanged count, a cancelled execution, the history limit with cleanup of dropped commands,
 * and a refused nested undo. Only the first test uses the shared instance, clearing it first; the
 * others build their own manager.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Xunit;

namespace Draviza.Common.UndoManager.Tests
{
    public class UndoManagerTests
    {
        private class AppendCommand : CUndoableCommand
        {
            private readonly List<string> _log;
            private readonly string _text;
            public bool CleanedUp;

            public AppendCommand(List<string> log, string text)
            {
                _log = log;
                _text = text;
            }

            public override void Execute() { _log.Add(_text); }

            /// <summary>
            /// List.Remove drops only the first matching entry, so undoing one of two equal texts
            /// would leave the other.
            /// </summary>
            public override void UndoExecute() { _log.Remove(_text); }

            public override void Cleanup() { CleanedUp = true; }
        }

        private class CancelledCommand : CUndoableCommand
        {
            public override void Execute() { throw new CancelUndoableCommandExecutionException(); }

            public override void UndoExecute() { }
        }

        [Fact]
        public void UndoAndRedoAnEdit()
        {
            var manager = CUndoManager.GetInstance();
            // The shared instance may still hold history, and clearing it lets UndoPossible turn
            // false after the single undo below.
            manager.Clear();
            var log = new List<string>();
            int changes = 0;
            manager.StateChanged += (sender, e) => changes++;

            var group = new CUndoableCommandCollection();
            group.AddCommand(new AppendCommand(log, "a"));
            group.AddCommand(new AppendCommand(log, "b"));
            manager.Execute(group);
            Assert.Equal(new[] { "a", "b" }, log);

            manager.Undo();
            Assert.Empty(log);
            Assert.False(manager.UndoPossible);
            Assert.True(manager.RedoPossible);

            manager.Redo();
            Assert.Equal(new[] { "a", "b" }, log);
            // One change each for the execute, the undo and the redo gives 3.
            Assert.Equal(3, changes);

            // The cancelled command has to leave no step behind: the next undo reverts the group
            // and empties the list.
            manager.Execute(new CancelledCommand());
            manager.Undo();
            Assert.Empty(log);
            Assert.False(manager.UndoPossible);
        }

        [Fact]
        public void HistoryKeepsNoMoreStepsThanItsLimitAndCleansUpTheDropped()
        {
            var manager = new CUndoManager { CountUndoable = 2 };
            var log = new List<string>();
            var commands = new List<AppendCommand>();
            foreach (var text in new[] { "a", "b", "c" })
            {
                commands.Add(new AppendCommand(log, text));
                manager.Execute(commands[commands.Count - 1]);
            }

            // With a limit of 2, executing the third command pushes out the first, which gets its
            // cleanup.
            Assert.True(commands[0].CleanedUp);
            manager.Undo();
            manager.Undo();
            Assert.False(manager.UndoPossible);
            Assert.Equal(new[] { "a" }, log);

            // A new step after two undos discards both redoable steps, and their commands are
            // cleaned up too.
            manager.Execute(new AppendCommand(log, "d"));
            Assert.False(manager.RedoPossible);
            Assert.True(commands[1].CleanedUp && commands[2].CleanedUp);
        }

        [Fact]
        public void AnUndoFromInsideAnUndoIsRefused()
        {
            var manager = new CUndoManager();
            var inner = new ReenteringCommand(manager);
            manager.Execute(inner);

            Assert.Throws<ApplicationException>(() => manager.Undo());
            // The manager has to leave its in-action state even though the nested undo threw.
            Assert.False(manager.DuringAction);
        }

        private class ReenteringCommand : CUndoableCommand
        {
            private readonly CUndoManager _manager;

            public ReenteringCommand(CUndoManager manager) { _manager = manager; }

            public override void Execute() { }

            public override void UndoExecute() { _manager.Undo(); }
        }
    }
}
