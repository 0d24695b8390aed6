/*
 * Removes positions from a reaction definition while remembering, for each one, its index in the
 * reaction's position list before anything was removed. Positions that are not in the reaction are
 * skipped. Undo inserts the positions again in ascending index order.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas
{
    /// <summary>
    /// Takes positions out of a sticky reaction; undo puts them back at their former places in the
    /// reaction's order.
    /// </summary>
    public class FunctionalAreaRemovePositionsFromStickyReactionCommand : CUndoableCommand
    {
        private readonly IApplicationController _appController;
        private readonly ReactionDefinition _reaction;
        private readonly List<Position> _positions;
        private readonly SortedDictionary<int, Position> _removedPositions = new SortedDictionary<int, Position>();

        public FunctionalAreaRemovePositionsFromStickyReactionCommand(IApplicationController appController, ReactionDefinition reaction, IEnumerable<Position> positions)
        {
            _appController = appController;
            _reaction = reaction;
            _positions = new List<Position>(positions);
        }

        public override void Execute()
        {
            _removedPositions.Clear();
            foreach (Position position in _positions)
            {
                // All indexes are read before any removal, so each one is the position's place in
                // the original order. For example, in [A,B,C,D], removing B and D stores 1→B and
                // 3→D and leaves [A,C]. Undo inserts B at 1, giving [A,B,C], then D at 3, giving
                // [A,B,C,D].
                int index = _reaction.Positions.IndexOf(position);
                if (index >= 0)
                {
                    _removedPositions.Add(index, position);
                }
            }
            foreach (Position position in _removedPositions.Values)
            {
                _reaction.RemovePosition(position);
            }

            if (ShouldNotify)
            {
                // The notification lists only the positions that were actually removed.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PositionsRemovedFromReactionDefinition,
                    null, new List<object>(_removedPositions.Values), this);
            }
        }

        public override void UndoExecute()
        {
            // Ascending indexes: each one is valid once the lower ones are back.
            foreach (KeyValuePair<int, Position> removed in _removedPositions)
            {
                _reaction.AddPosition(removed.Value, removed.Key);
            }

            if (ShouldNotify)
            {
                // Undo reports the change as an update of the reaction rather than listing the
                // positions.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionUpdated,
                    new List<object> { _reaction }, null, this);
            }
        }
    }
}
