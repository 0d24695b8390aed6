/*
 * Undoable command that switches a reaction definition from manual to automatic position ordering.
 * Execute snapshots the current order, clears the manual flag, re-sorts by the definition's
 * orientation and directions, and rearranges the owning reaction area. Undo writes the snapshot
 * back and sets the manual flag again. Redo repeats the sort without taking a new snapshot.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionClearManualOrientationCommand : CUndoableCommand
    {
        private readonly ReactionDefinition _reaction;
        private readonly IApplicationController _appController;
        private readonly List<Position> _positionsSave = new List<Position>();

        public ReactionClearManualOrientationCommand(ReactionDefinition reaction, IApplicationController appController)
        {
            _reaction = reaction;
            _appController = appController;
        }

        public override void Execute()
        {
            foreach (Position p in _reaction.Positions)
            {
                // The order is captured before sorting so undo can restore the exact manual
                // sequence.
                _positionsSave.Add(p);
            }

            _reaction.IsManualOrientation = false;
            _reaction.PerformPositionSorting(_reaction.Orientation, _reaction.VerticalDirection,
                                            _reaction.HorizontalDirection);
            var ra = _reaction.ContentArea as ReactionArea;
            // The area is rearranged after every order change so its layout follows the
            // definition's new sequence.
            ra.RearrangePositions();
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, null, _reaction, false);
        }

        public override void UndoExecute()
        {
            _reaction.SetPositionSorting(_positionsSave);
            // The saved order is restored before the manual flag is set back.
            _reaction.IsManualOrientation = true;

            var ra = _reaction.ContentArea as ReactionArea;
            ra.RearrangePositions();
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
        }

        public override void RedoExecute()
        {
            _reaction.IsManualOrientation = false;
            _reaction.PerformPositionSorting(_reaction.Orientation, _reaction.VerticalDirection,
                                            _reaction.HorizontalDirection);

            var ra = _reaction.ContentArea as ReactionArea;
            ra.RearrangePositions();
            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);            
        }
    }
}
