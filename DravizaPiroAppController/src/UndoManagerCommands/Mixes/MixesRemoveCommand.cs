/*
 * Removes several mixes as one undoable step by wrapping one MixRemoveCommand per mix in a command
 * collection. The inner commands are silenced. After the collection runs, the outer command sends
 * a single selection change and a single data change for the whole list. Undo and redo delegate to
 * the collection and then report the mixes as added or removed again.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    public class MixesRemoveCommand : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private List<Mix> _mixList;
        private CUndoableCommandCollection _commandCollection;

        public MixesRemoveCommand(IEnumerable<Mix> mixList, IApplicationController applicationController)
        {
            // The list is copied, so the set of mixes is fixed at construction.
            _mixList = mixList.ToList<Mix>();
            _applicationController = applicationController;

            CUndoableCommandCollection multiCommand = new CUndoableCommandCollection();
            foreach (Mix mix in _mixList)
            {
                MixRemoveCommand innerCmd = new MixRemoveCommand(mix, _applicationController);
                // Silences the per-mix notifications; otherwise listeners would receive one event
                // per mix on top of the batch event.
                innerCmd.ShouldNotify = false;
                multiCommand.AddCommand(innerCmd);
            }

            _commandCollection = multiCommand;
        }

        public override void Execute()
        {
            // The collection runs first, so the notifications describe the state after all
            // removals.
            _commandCollection.Execute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, this, false);
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixRemoved, null, _mixList, this, false);
            }
        }

        public override void UndoExecute()
        {
            _commandCollection.UndoExecute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, this, false);
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixAdded, _mixList, null, this, false);
            }
        }

        public override void RedoExecute()
        {
            _commandCollection.RedoExecute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, this, false);
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixRemoved, null, _mixList, this, false);
            }
        }
    }
}
