using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands
{
    /// <summary>
    /// Base of the undoable commands that show a transport command of a run: it holds the
    /// transport command to select and whether the new selection is added to the current one
    /// (multi-selection) or replaces it.
    /// </summary>
    public abstract class TransportBaseCommand : CUndoableCommand
    {
        /// <summary>
        /// The transport command that the derived command selects; null for commands that select
        /// fluid transports instead.
        /// </summary>
        protected TransportCommandBase _transportCommand;

        protected TransportBaseCommand()
        {
        }

        protected TransportBaseCommand(TransportCommandBase transportCommand)
        {
            _transportCommand = transportCommand;
        }

        /// <summary>
        /// When true, the derived command keeps the current selection and adds to it; by default
        /// the current selection is cleared first.
        /// </summary>
        public bool IsMultiSelection { get; set; }
    }
}
