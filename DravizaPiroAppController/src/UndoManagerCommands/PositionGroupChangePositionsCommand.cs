/*
 * Undoable change of a position group's positions. Each constructor records the group's full
 * content at creation time in _previousPositions, together with the lists of new and old
 * positions. How Execute and UndoExecute change the group depends on how many old positions were
 * given. Both raise a PositionGroupUpdatedPositions notification only when ShouldNotify is set.
 */
using System.Collections.Generic;
using System.Linq;

using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class PositionGroupChangePositionsCommand : CUndoableCommand
    {
        private IApplicationController _applicationController;

        private List<Position> _previousPositions;
        private List<Position> _newPositions;
        private List<Position> _oldPositions;
        private PositionGroup _positionGroup;

        public PositionGroupChangePositionsCommand(PositionGroup positionGroup, IEnumerable<Position> newPositions, IEnumerable<Position> oldPositions, IApplicationController appCtrl)
        {
            _newPositions = newPositions.ToList<Position>();
            _oldPositions = oldPositions.ToList<Position>();
            _positionGroup = positionGroup;
            _applicationController = appCtrl;
            // The snapshot is taken here, so undoing a full rebuild returns the group to its
            // content at construction time, not at Execute.
            _previousPositions = positionGroup.Positions.ToList<Position>();
        }

        /// <summary>
        /// Single-position form with one old and one new position, which makes Execute swap that
        /// position in place.
        /// </summary>
        public PositionGroupChangePositionsCommand(PositionGroup positionGroup, Position newPositions, Position oldPositions, IApplicationController appCtrl)
        {
            _newPositions = new List<Position>();
            _newPositions.Add(newPositions);
            _oldPositions = new List<Position>();
            _oldPositions.Add(oldPositions);
            _positionGroup = positionGroup;
            _applicationController = appCtrl;
            _previousPositions = positionGroup.Positions.ToList<Position>();
        }

        public override void Execute()
        {
            // There are three cases. More than one old position rebuilds the group from
            // _newPositions. Exactly one old position is swapped for _newPositions[0]. None, which
            // is an addition, also rebuilds the group from _newPositions. Example: old [p2] and
            // new [p5] on group [p1,p2,p3] calls ReplacePosition(p2, p5).
            if (_oldPositions.Count > 0)
            {
                if (_oldPositions.Count > 1)
                {
                    _positionGroup.ClearPositions();
                    _positionGroup.AddPositionRange(_newPositions);
                }
                else
                {
                    // With exactly one old position this loop runs once, and _newPositions must
                    // hold at least one entry or the indexing throws.
                    for (int i = 0; i < _oldPositions.Count; i++)
                    {
                        _positionGroup.ReplacePosition(_oldPositions[i], _newPositions[i]);
                    }
                }
            }
            else //was added
            {
                _positionGroup.ClearPositions();
                _positionGroup.AddPositionRange(_newPositions);
            }
            if (this.ShouldNotify)
            {
                // The new positions are passed as the changed data and the previous full content
                // as the old data; undo passes them the other way round.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PositionGroupUpdatedPositions, _newPositions, _previousPositions, this, false);
            }
        }

        public override void UndoExecute()
        {
            if (_oldPositions.Count > 0)
            {
                // When Execute rebuilt the whole group, the full previous content is restored;
                // otherwise the single position is swapped back.
                if (_oldPositions.Count > 1)
                {
                    _positionGroup.ClearPositions();
                    _positionGroup.AddPositionRange(_previousPositions);
                }
                else
                {
                    for (int i = 0; i < _oldPositions.Count; i++)
                    {
                        _positionGroup.ReplacePosition(_newPositions[i], _oldPositions[i]);
                    }
                }
            }
            else //was added
            {
                _positionGroup.ClearPositions();
                _positionGroup.AddPositionRange(_previousPositions);
            }
            if (this.ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.PositionGroupUpdatedPositions, _previousPositions, _newPositions, this, false);
            }
        }
    }
}
