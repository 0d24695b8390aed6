/*
 * Sets one tip state on every tip of one or more tip plates as an undoable step. Each plate is
 * cloned at construction, before anything changes. Undo restores each position's state from the
 * clone whose parent arrestor has the same display coordinate and whose position has the same
 * internal id. Both directions report the touched positions in one TipStateChanged data change
 * when ShouldNotify is set.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Tips
{
    /// <summary>
    /// Command to change the availability state for a whole tip plate.
    /// </summary>
    public class TipPlateChangeAvailabilityStateUCmd : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private List<TipPlate> _tipPlates = new List<TipPlate>();
        /// <summary>
        /// The clones capture tip states when the command is built, so it must be constructed
        /// before the plates are changed.
        /// </summary>
        private List<TipPlate> _clonedTipPlatesForUndo = new List<TipPlate>();
        private TipState _tipStateToSet;

        public TipPlateChangeAvailabilityStateUCmd(IApplicationController appCtrl, TipState tipState, IEnumerable<TipPlate> tipPlates)
        {
            _applicationController = appCtrl;
            _tipPlates.AddRange(tipPlates);
            _tipStateToSet = tipState;

            foreach (TipPlate toCopy in _tipPlates)
            {
                _clonedTipPlatesForUndo.Add(toCopy.Clone() as TipPlate);
            }
        }

        /// <summary>
        /// Single-plate overload that builds the same state as the list constructor does for one
        /// plate.
        /// </summary>
        public TipPlateChangeAvailabilityStateUCmd(IApplicationController appCtrl, TipState tipState, TipPlate tipPlate)
        {
            _applicationController = appCtrl;
            _tipPlates.Add(tipPlate);
            _tipStateToSet = tipState;

            _clonedTipPlatesForUndo.Add(tipPlate.Clone() as TipPlate);
        }

        public override void Execute()
        {
            List<Position> changeds = new List<Position>();

            foreach (TipPlate tp in _tipPlates)
            {
                // Each position's allocation must be a Tip; any other allocation makes the cast
                // null and the assignment throws.
                foreach (Position pos in tp.Positions)
                {
                    (pos.Allocation as Tip).TipState = _tipStateToSet;
                    // Every position is reported, even if its state already matched.
                    changeds.Add(pos);
                }
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.TipStateChanged, changeds, null, this, false);
            }
        }

        public override void UndoExecute()
        {
            List<Position> changeds = new List<Position>();

            foreach (TipPlate tipPlate in _tipPlates)
            {
                foreach (Position pos in tipPlate.Positions)
                {
                    // search matching tip plate from the clone copies
                    TipPlate clonedTipPlate = _clonedTipPlatesForUndo.Where(tp => tp.ParentArrestor.DisplayCoordinate == tipPlate.ParentArrestor.DisplayCoordinate).FirstOrDefault();
                    // Plates are matched by their arrestor's display coordinate rather than by
                    // reference, because the clones are separate objects; if two clones share a
                    // coordinate, the first one wins.
                    if (clonedTipPlate != null)
                    {
                        // search matching position from the clone of tip plate
                        Position clonedPosition = clonedTipPlate.Positions.Where(p => p.InternalId == pos.InternalId).FirstOrDefault();
                        // A position with no matching clone keeps its current state and is left
                        // out of the notification.
                        if (clonedPosition != null)
                        {
                            (pos.Allocation as Tip).TipState = (clonedPosition.Allocation as Tip).TipState;
                            changeds.Add(pos);
                        }
                    }
                }
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.TipStateChanged, changeds, null, this, false);
            }
        }
    }
}
