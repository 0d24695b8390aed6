/*
 * Records a display-name change on a Reserved object for undo and redo; the change happens before
 * the command is created, so Execute does nothing. The constructor clones the current state, which
 * RedoExecute copies back, while UndoExecute copies the name from the clone passed in as the
 * earlier state.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class UpdateReservedPropertiesCommand : CUndoableCommand
    {
        internal Reserved _previousClonedReserved;
        internal Reserved _currentClonedReserved;
        internal Reserved _currentReserved;
        internal IApplicationController _appController;

        public UpdateReservedPropertiesCommand(Reserved originalClonedReserved, Reserved currentReserved, 
            IApplicationController appController)
        {
            _previousClonedReserved = originalClonedReserved;
            _currentClonedReserved = (currentReserved.Clone() as Reserved);
            _currentReserved = currentReserved;
            _appController = appController;
        }

        public override void Execute()
        {
        }

        public override void UndoExecute()
        {
            // Only DisplayName is restored, and both notifications are sent regardless of
            // ShouldNotify.
            _currentReserved.DisplayName = _previousClonedReserved.DisplayName;

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentReserved, this);
            _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, _currentReserved, this);
        }

        public override void RedoExecute()
        {
            base.RedoExecute();

            _currentReserved.DisplayName = _currentClonedReserved.DisplayName;

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentReserved, this);
            _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, _currentClonedReserved, this);
        }
    }
}
