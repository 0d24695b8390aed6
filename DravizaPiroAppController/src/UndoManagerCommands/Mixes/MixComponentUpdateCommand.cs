/*
 * Undoable record of an edit to a mix component that the caller has already applied; Execute
 * itself only notifies. It keeps the caller's pre-edit object and a clone of the edited state.
 * Undo and redo copy one of them into the live component with CopyTo. Each step sends a data
 * change only when ShouldNotify is set.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Mixes
{
    public class MixComponentUpdateCommand : CUndoableCommand
    {
        private readonly MixComponent _unmodifiedMixComponent;
        private readonly MixComponent _cloneOfModifiedMixComponent;
        private readonly MixComponent _modifiedMixComponent;
        private readonly IApplicationController _appController;

        public MixComponentUpdateCommand(MixComponent unmodifiedMixComponent, MixComponent modifiedMixComponent, IApplicationController appController)
        {
            _unmodifiedMixComponent = unmodifiedMixComponent;
            // Cloning at construction freezes the edited state, so redo can restore it even after
            // undo has overwritten the live object.
            _cloneOfModifiedMixComponent = modifiedMixComponent.Clone() as MixComponent;
            _modifiedMixComponent = modifiedMixComponent;
            _appController = appController;
        }

        public override void Execute()
        {
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _modifiedMixComponent, this, false);
            }
        }

        public override void UndoExecute()
        {
            // CopyTo overwrites the live component in place rather than replacing the object.
            _unmodifiedMixComponent.CopyTo(_modifiedMixComponent);
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _modifiedMixComponent, this, false);
            }
        }

        public override void RedoExecute()
        {
            _cloneOfModifiedMixComponent.CopyTo(_modifiedMixComponent);
            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _modifiedMixComponent, this, false);
            }
        }
    }
}
