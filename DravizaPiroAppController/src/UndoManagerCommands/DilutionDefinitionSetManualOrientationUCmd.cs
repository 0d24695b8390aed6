/*
 * Undoable command that switches a dilution to manual orientation. It records the dilution's
 * previous flag when constructed. Execute and RedoExecute set the flag to true, and UndoExecute
 * writes back the recorded value. Each step raises a data-changed notification only when
 * ShouldNotify is set.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class DilutionDefinitionSetManualOrientationUCmd : CUndoableCommand
    {
        private readonly DilutionBase _dilution;
        private bool _isManualOrientation;
        private readonly IApplicationController _appController;

        public DilutionDefinitionSetManualOrientationUCmd(DilutionBase dilution, IApplicationController appController)
        {
            _dilution = dilution;
            // The value is captured in the constructor, not in Execute, so undo restores the flag
            // as it was when the command was created.
            _isManualOrientation = _dilution.IsManualOrientation;
            _appController = appController;
        }

        public override void Execute()
        {
            _dilution.IsManualOrientation = true;

            // Execute uses the short overload with a null hint, while undo and redo pass the
            // DilutionUpdated hint and the dilution in a list.
            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, _dilution);
        }

        public override void UndoExecute()
        {
            _dilution.IsManualOrientation = _isManualOrientation;

            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.DilutionUpdated,
                    new List<object>() { _dilution }, null, this);
        }

        public override void RedoExecute()
        {
            _dilution.IsManualOrientation = true;

            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.DilutionUpdated,
                    new List<object>() { _dilution }, null, this);
        }
    }
}
