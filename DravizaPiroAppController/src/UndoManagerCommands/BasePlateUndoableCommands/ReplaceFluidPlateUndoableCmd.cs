/*
 * Undoable command that swaps a fluid plate on a base plate for a copy of another plate, carrying
 * over each well's content, remaining volume, functional area and position group membership.
 * Execute checks that the new plate has at least as many positions and that the base plate accepts
 * it at the old plate's arrestor, then moves well data position by position, swaps the plates on
 * the base plate and moves the selection. UndoExecute walks the new plate's positions the same way
 * to move the data back. Both report the added and removed plate when ShouldNotify is set.
 */
using System;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands.BasePlateUndoableCommands
{
    public class ReplaceFluidPlateUndoableCmd : CUndoableCommand
    {
        FluidPlate _plateToReplace;
        FluidPlate _newPlate;
        IApplicationController _applicationController;

        /// <summary>
        /// The copy is taken here, once, so later changes to newPlate do not reach the plate that
        /// gets inserted.
        /// </summary>
        public ReplaceFluidPlateUndoableCmd(IApplicationController appCtrl, FluidPlate plateToReplace, FluidPlate newPlate)
        {
            _applicationController = appCtrl;
            _plateToReplace = plateToReplace;
            // Never attach from clipboard, always create a clone
            FluidPlate clone = (newPlate.Clone() as FluidPlate);
            // The copy's IsClone flag is cleared before it is stored.
            clone.IsClone = false;
            _newPlate = clone;
        }

        public override void Execute()
        {
            // All checks run before anything is changed, so a failing check leaves both plates and
            // the base plate untouched.
            if(_plateToReplace == null || _newPlate == null)
            {
                throw new ArgumentNullException("One of the provided plates is null.");
            }

            // First check, whether the replaced plate has at least the same count of positions
            if (_newPlate.Positions.Count < _plateToReplace.Positions.Count)
            {
                // For example, replacing a 96-position plate with a 48-position plate stops here,
                // before any well data moves.
                throw new UnableToReplaceFluidPlateException("PositionCountDoesNotMatch");
            }

            // Second, check, whether the base plate accepts the new plate at the given position
            if (!_plateToReplace.BasePlate.IsAddPlatePossible(_newPlate, _plateToReplace.ParentArrestor))
            {
                // The new plate is tested against the arrestor the old plate occupies, which is
                // the slot it is added to further down.
                throw new UnableToReplaceFluidPlateException("ReplaceConditionsDoNotMatch");
            }

            // Now replace the contents of all positions
            foreach (Position oldPosition in _plateToReplace.Positions)
            {
                //looking for preferably the same wellid
                Position newPosition = null;
                // Regular plates are matched by internal well id, then by row and column where no
                // well has that id. Non-regular plates are matched by row and column.
                if(_newPlate.Regularity != RegularityType.Asymetrical)
                {
                    // Matching by internal id keeps data on the well with the same id even where
                    // the two plates lay ids out differently.
                    newPosition = _newPlate.GetPositionForInternalId(oldPosition.InternalId);
                }
                // if it's not possible to find a well with the same wellId, then look for a well in the nearest row and column
                if (newPosition == null)
                {
                    // Row and column come from the old plate and are looked up on the new one.
                    int column = _plateToReplace.GetColumnOf(oldPosition);
                    int row = _plateToReplace.GetRowOf(oldPosition);
                    newPosition = _newPlate.GetPositionAt(row, column);
                }
                // The new position takes the old one's functional area before the area's own
                // references are switched below.
                newPosition.FunctionalArea = oldPosition.FunctionalArea;
                Well oldWell = oldPosition.Allocation as Well;
                Well newWell = newPosition.Allocation as Well;
                // The same Content object moves to the new well and is pointed back at it, so the
                // link holds in both directions.
                newWell.Content = oldWell.Content;
                if (oldWell.Content != null)
                {
                    if (oldWell.Content.HasAlternativeWells)
                    {
                        // Minimum fluid level is carried over only for content that has
                        // alternative wells.
                        newWell.MinimumFluidLevel = oldWell.MinimumFluidLevel;
                    }
                    newWell.Content.Well = newWell;
                }
                    
                newWell.RemainingVolume = oldWell.RemainingVolume;

                // If the old well was an alternative well of some content, that content is updated
                // to refer to the new well.
                if (oldWell.IsAlternativeWell)
                {
                    Content sampleMixture = oldWell.AlternativeWellParentContent;
                    sampleMixture.ReplaceAlternativeWell(oldWell, newWell);
                }
                ContentArea containingArea = newPosition.FunctionalArea as ContentArea;
                if (containingArea != null)
                {
                    // Groups are found through the old position, so this must run before the area
                    // itself swaps the position.
                    var referencingPositionGroups = containingArea.FindPositionGroupsForPosition(oldPosition);
                    foreach (PositionGroup referencingPositionGroup in referencingPositionGroups)
                    {
                        referencingPositionGroup.ReplacePosition(oldPosition, newPosition);
                    }
                    
                    containingArea.ReplacePosition(oldPosition, newPosition);
                }
                // Dereference the plate
                oldPosition.FunctionalArea = null;
            }
            // Now really replace the plates
            _plateToReplace.BasePlate.RemovePlate(_plateToReplace);
            // The old plate is removed first, then the new plate is added at the arrestor the old
            // one held; afterwards the old plate's links to arrestor and base plate are cleared.
            _plateToReplace.BasePlate.AddPlate(_newPlate, _plateToReplace.ParentArrestor);
            _newPlate.ParentArrestor = _plateToReplace.ParentArrestor;
            _plateToReplace.ParentArrestor = null;
            _plateToReplace.BasePlate = null;
           
            // The selection follows the swap: a selected old plate is replaced by the new plate in
            // the selection.
            if(_applicationController.SelectedItems.Contains(_plateToReplace))
            {
                _applicationController.RemoveSelectedItem(_plateToReplace);
                _applicationController.AddSelectedItem(_newPlate);
            }


            // The new plate is reported as added and the old plate as removed.
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AddRemove,
                    new object[] { _newPlate }, new object[] { _plateToReplace }, this, false);
        }

        /// <summary>
        /// Mirrors Execute with the roles swapped, without capacity checks: each position of the
        /// new plate is mapped onto the original plate and its well data moved back. Regularity is
        /// still read from the new plate.
        /// </summary>
        public override void UndoExecute()
        {
            // First replace the contents of all positions
            foreach (Position oldPosition in _newPlate.Positions)
            {
                //looking for preferably the same wellid
                Position newPosition = null;
                if (_newPlate.Regularity != RegularityType.Asymetrical)
                {
                    newPosition = _plateToReplace.GetPositionForInternalId(oldPosition.InternalId);
                }
                // if it's not possible to find a well with the same wellId, then look for a well in the nearest row and column
                if (newPosition == null)
                {
                    int column = _newPlate.GetColumnOf(oldPosition);
                    int row = _newPlate.GetRowOf(oldPosition);
                    newPosition = _plateToReplace.GetPositionAt(row, column);
                }
                // A position of the new plate with no counterpart on the original plate is
                // skipped, since the new plate may have more positions.
                if (newPosition != null)
                {
                    newPosition.FunctionalArea = oldPosition.FunctionalArea;
                    Well oldWell = oldPosition.Allocation as Well;
                    Well newWell = newPosition.Allocation as Well;
                    newWell.Content = oldWell.Content;
                    
                    if (oldWell.Content != null)
                    {
                        newWell.Content.Well = newWell;
                    }

                    // Display names are restored here, though Execute does not transfer them.
                    newWell.DisplayName = oldWell.DisplayName;
                    newWell.RemainingVolume = oldWell.RemainingVolume;

                    if (oldWell.IsAlternativeWell)
                    {
                        Content sampleMixture = oldWell.AlternativeWellParentContent;
                        sampleMixture.ReplaceAlternativeWell(oldWell, newWell);
                    }
                    ContentArea containingArea = newPosition.FunctionalArea as ContentArea;
                    if (containingArea != null)
                    {
                        var referencingPositionGroups = containingArea.FindPositionGroupsForPosition(oldPosition);
                        foreach (PositionGroup referencingPositionGroup in referencingPositionGroups)
                        {
                            referencingPositionGroup.ReplacePosition(oldPosition, newPosition);
                        }

                        containingArea.ReplacePosition(oldPosition, newPosition);
                    }
                    // Dereference the plate
                    oldPosition.FunctionalArea = null;
                }
            }
            // Now really replace the plates
            _newPlate.BasePlate.RemovePlate(_newPlate);
            // The original plate returns to the arrestor the new plate held.
            _newPlate.BasePlate.AddPlate(_plateToReplace, _newPlate.ParentArrestor);
            _plateToReplace.ParentArrestor = _newPlate.ParentArrestor;
            _newPlate.ParentArrestor = null;
            _newPlate.BasePlate = null;

            if (_applicationController.SelectedItems.Contains(_newPlate))
            {
                _applicationController.RemoveSelectedItem(_newPlate);
                _applicationController.AddSelectedItem(_plateToReplace);
            }

            // The reverse of Execute: the original plate is reported as added and the new plate as
            // removed.
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.AddRemove,
                    new object[] { _plateToReplace }, new object[] { _newPlate }, this, false);
        }

    }
}
