/*
 * Records an edit of a position group's display name and viscosity that has already been applied.
 * The caller passes a clone taken before the edit, along with the edited group. The constructor
 * clones the edited group again for redo, and Execute only announces the change. Undo and redo
 * copy the two properties back from the matching clone and then announce the change.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class UpdateContentGroupCommand : CUndoableCommand
    {
        private PositionGroup _clonedPositionGroup;
        private PositionGroup _currentPositionGroup;
        private PositionGroup _clonedPositionGroupForRedo;
        private AppController.Interfaces.IApplicationController _appController;

        public UpdateContentGroupCommand(PositionGroup clonedPositionGroup, PositionGroup currentPositionGroup, AppController.Interfaces.IApplicationController appController)
        {
            _clonedPositionGroup = clonedPositionGroup;
            _currentPositionGroup = currentPositionGroup;
            // Cloned at construction, so redo restores the values the group held when the command
            // was created.
            _clonedPositionGroupForRedo = currentPositionGroup.Clone() as PositionGroup;
            _appController = appController;
        }

        public override void Execute()
        {
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentPositionGroup, this, false);
        }

        public override void UndoExecute()
        {
            // Only these two properties are restored; no other change to the group is undone here.
            _currentPositionGroup.DisplayName = _clonedPositionGroup.DisplayName;
            _currentPositionGroup.Viscosity = _clonedPositionGroup.Viscosity;
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentPositionGroup, this, false);
        }

        public override void RedoExecute()
        {
            _currentPositionGroup.DisplayName = _clonedPositionGroupForRedo.DisplayName;
            _currentPositionGroup.Viscosity = _clonedPositionGroupForRedo.Viscosity;
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentPositionGroup, this, false);
        }
    }
}
