using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    /// <summary>
    /// Sets one tip state on all selected tips and restores each tip's own earlier state on undo.
    /// </summary>
    public class TipsSetStateCommand: CUndoableCommand
    {
        private List<Position> _selectedTipPositions = new List<Position>();
        private TipState _newTipState;
        private IApplicationController _appCtrl;
        private Dictionary<Position, TipState> _previousPositionTipState;

        /// <summary>
        /// Creates a new <see cref="TipsSetStateCommand"/> object.
        /// </summary>
        /// <param name="tipState">The new tip state.</param>
        /// <param name="appCtrl">Reference to the application controller.</param>    
        public TipsSetStateCommand(TipState tipState, IApplicationController appCtrl)
        {
            _newTipState = tipState;
            _appCtrl = appCtrl;

            // Previous states are captured at construction, so undo restores the states as they
            // were when the command was created, not when it ran. A position reached twice, for
            // example a position selected together with its plate, is recorded only once.
            _previousPositionTipState = new Dictionary<Position, TipState>();
            // collect all previous tip states
            foreach (var item in _appCtrl.SelectedItems)
            {
                if (item is Position && (item as Position).Allocation is Tip && !_previousPositionTipState.ContainsKey(item as Position))
                {
                    var tipPos = (item as Position);
                    _previousPositionTipState.Add(tipPos, (tipPos.Allocation as Tip).TipState);
                    _selectedTipPositions.Add(tipPos);
                }
                else if (item is TipPlate)
                {
                    var tipPlate = (item as TipPlate);
                    foreach (Position position in tipPlate.Positions)
                    {
                        // Every position of a selected tip plate or area must hold a Tip; an empty
                        // allocation throws NullReferenceException here.
                        if (_previousPositionTipState.ContainsKey(position))
                            continue;
                        _previousPositionTipState.Add(position, (position.Allocation as Tip).TipState);
                        _selectedTipPositions.Add(position);
                    }
                }
                else if (item is TipArea)
                {
                    var tipArea = (item as TipArea);
                    foreach (Position position in tipArea.Positions)
                    {
                        if (_previousPositionTipState.ContainsKey(position))
                            continue;
                        _previousPositionTipState.Add(position, (position.Allocation as Tip).TipState);
                        _selectedTipPositions.Add(position);
                    }
                }
            }
        }

        public override void Execute()
        {
            // we need to remember for which plates we have changed states so we can
            // check it for adjustment flags later on
            HashSet<TipPlate> changedTipPlates = new HashSet<TipPlate>();

            // change tip positions to the new states
            foreach (var pos in _selectedTipPositions)
            {
                (pos.Allocation as Tip).TipState = _newTipState;
                // mark as not used
                (pos.Allocation as Tip).IsUsed = false;

                // The HashSet ignores repeats; the check only skips a redundant add.
                if (!changedTipPlates.Contains(pos.Plate))
                    changedTipPlates.Add(pos.Plate as TipPlate);
            }

            // check for plate adjustment
            foreach (var plate in changedTipPlates)
            {
                // A plate keeps its adjusted flag only while at least one of its tips is still in
                // the Changes state.
                var hasChanges = plate.Positions.Cast<Position>().Where(position => (position.Allocation as Tip).TipState == TipState.Changes).Any();
                if (!hasChanges)
                    plate.IsAdjusted = false;
            }

            // notify about the changed tip states
            if (ShouldNotify)
                _appCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.TipStateChanged, _selectedTipPositions, null, this, shouldNotifyParent: false);
        }

        /// <summary>
        /// IsUsed is reset to false rather than restored. The IsAdjusted flag cleared by Execute is
        /// not set back here.
        /// </summary>
        public override void UndoExecute()
        {
            // recover the tip states
            foreach (var pos in _selectedTipPositions)
            {
                var tipState = _previousPositionTipState[pos];
                (pos.Allocation as Tip).TipState = tipState;
                (pos.Allocation as Tip).IsUsed = false;
            }

            if (ShouldNotify)
                _appCtrl.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.TipStateChanged, _selectedTipPositions, null, this, shouldNotifyParent: false);
        }
    }
}
