/*
 * Records a reagent property edit that has already been made on the live object, so that it can be
 * undone and redone. The caller supplies a clone taken before the edit, and the constructor clones
 * the edited state itself. Execute only announces the change. Undo and Redo copy the same seven
 * properties from one snapshot or the other onto the live reagent, then announce the change again.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reagents
{
    public class ReagentUpdatePropertiesUCmd: CUndoableCommand
    {
        /// <summary>
        /// Pre-edit snapshot from the caller; it must have been cloned before the edit, because
        /// UndoExecute restores every listed property from it.
        /// </summary>
        private Reagent _previousClonedReagent;
        private Reagent _currentClonedReagent;
        private Reagent _currentReagent;
        private IApplicationController _appController;

        public ReagentUpdatePropertiesUCmd(Reagent originalClonedReagent, Reagent currentReagent, IApplicationController appController)
        {
            _previousClonedReagent = originalClonedReagent;
            // Cloned at construction, so the reagent must already hold its edited values when this
            // command is built; later changes to the live reagent do not alter what redo restores.
            _currentClonedReagent = currentReagent.Clone() as Reagent;
            _currentReagent = currentReagent;
            _appController = appController;
        }

        #region ICommand Members

        /// <summary>
        /// No property is written here; the edit is already on the reagent, so Execute only sends
        /// the metadata-updated notification.
        /// </summary>
        public override void Execute()
        {
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReagentMetadataUpdated, new List<Reagent> { _currentReagent }, null, this, false);
        }

        public override void UndoExecute()
        {
            _currentReagent.DisplayName = _previousClonedReagent.DisplayName;
            _currentReagent.Viscosity = _previousClonedReagent.Viscosity;
            // Id is part of the restored set, so undo also reverts a changed Id.
            _currentReagent.Id = _previousClonedReagent.Id;
            _currentReagent.ShouldCarryOverFluidToAlternativeWells = _previousClonedReagent.ShouldCarryOverFluidToAlternativeWells;
            _currentReagent.IsReturnRemainingQuantityEnabled = _previousClonedReagent.IsReturnRemainingQuantityEnabled;
            _currentReagent.TakeoverFluidVolumePercentage = _previousClonedReagent.TakeoverFluidVolumePercentage;
            _currentReagent.AberrationMarginPercentage = _previousClonedReagent.AberrationMarginPercentage;

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReagentMetadataUpdated, new List<Reagent> { _currentReagent }, null, this, false);
        }

        public override void RedoExecute()
        {
            // The base redo logic runs first; the edited values are copied back afterwards.
            base.RedoExecute();
            _currentReagent.DisplayName = _currentClonedReagent.DisplayName;
            _currentReagent.Viscosity = _currentClonedReagent.Viscosity;
            _currentReagent.Id = _currentClonedReagent.Id;
            _currentReagent.ShouldCarryOverFluidToAlternativeWells = _currentClonedReagent.ShouldCarryOverFluidToAlternativeWells;
            _currentReagent.IsReturnRemainingQuantityEnabled = _currentClonedReagent.IsReturnRemainingQuantityEnabled;
            _currentReagent.TakeoverFluidVolumePercentage = _currentClonedReagent.TakeoverFluidVolumePercentage;
            _currentReagent.AberrationMarginPercentage = _currentClonedReagent.AberrationMarginPercentage;

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReagentMetadataUpdated, new List<Reagent> { _currentReagent }, null, this, false);
        }
        #endregion
    }
}
