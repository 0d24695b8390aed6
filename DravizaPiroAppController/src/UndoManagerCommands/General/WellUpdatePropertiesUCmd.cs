/*
 * Records a change to a well's properties that has already been made, so it can be undone and
 * redone. The caller supplies a well holding the old settings, and the constructor snapshots the
 * changed well by cloning it. Undo and Redo copy one of these onto the same live well instance and
 * then notify, while Execute only notifies.
 */
using Draviza.Common.UndoManager;
using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using System;

namespace Draviza.Piro.AppController.UndoManagerCommands.General
{
    /// <summary>
    /// Well properties undoable command
    /// </summary>
    public class WellUpdatePropertiesUCmd : CUndoableCommand
    {
        /// <summary>
        /// The live well that Undo and Redo overwrite in place, so every holder of this reference
        /// sees the restored values.
        /// </summary>
        Well _changedWell;
        Well _previousSettingsWell;
        Well _changedWellForRedo;
        IApplicationController _applicationController;

        public WellUpdatePropertiesUCmd(Well changedWell, Well previousSettingsWell, IApplicationController applicationController)
        {
            _changedWell = changedWell;
            _previousSettingsWell = previousSettingsWell;
            _applicationController = applicationController;
            // Cloned at construction, so later edits to the live well do not alter what Redo
            // restores.
            _changedWellForRedo = ((ModelBase)_changedWell).Clone() as Well;
        }

        public override void Execute()
        {
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.WellPropertiesUpdated,
                    new List<Object>() {_changedWell},
                    null,
                    this, false);
            }
        }

        public override void UndoExecute()
        {
            ((Allocation) _previousSettingsWell).CopyTo(_changedWell);
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.WellPropertiesUpdated,
                    new List<Object>() {_changedWell},
                    null,
                    this, false);
            }
        }

        public override void RedoExecute()
        {
            ((Allocation) _changedWellForRedo).CopyTo(_changedWell);
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.WellPropertiesUpdated,
                    new List<Object>() {_changedWell},
                    null,
                    this, false);
            }
        }
    }
}
