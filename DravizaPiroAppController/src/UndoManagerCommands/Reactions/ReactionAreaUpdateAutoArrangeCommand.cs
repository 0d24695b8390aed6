/*
 * Switches the reaction area's auto-arrange flag as an undoable step. When the new state turns
 * auto-arrange on, DoExecute removes every non-sticky reaction position, keeps them in a list, and
 * rearranges the area. Undo puts back the original flag; if auto-arrange is then off, it removes
 * the current non-sticky positions, re-adds the kept ones and rearranges everything. The reaction
 * area is looked up from the current project on every call rather than held. Execute reports the
 * change with the sender it was given, while Undo and Redo report it with this command.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions {
    public class ReactionAreaUpdateAutoArrangeCommand : CUndoableCommand {
        private readonly bool _originalState;
        private readonly bool _modifiedState;
        private readonly IApplicationController _appController;
        private readonly object _sender;
        /// <summary>
        /// Filled by DoExecute and read by UndoExecute; it is cleared at the start of each
        /// DoExecute, so a redo replaces what the first execute kept.
        /// </summary>
        private readonly List<Position> _reactionPositionsSave = new List<Position>();

        public ReactionAreaUpdateAutoArrangeCommand(bool originalState, bool modifiedState, IApplicationController appController, object sender) {
            _originalState = originalState;
            _modifiedState = modifiedState;
            _appController = appController;
            _sender = sender;
        }

        public override void Execute() {

            var reactionArea = TheReactionArea;

            reactionArea.IsAutoArrange = _modifiedState;

            DoExecute(reactionArea);

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, reactionArea, _sender);
        }

        public override void UndoExecute() {
            

            var reactionArea = TheReactionArea;

            reactionArea.IsAutoArrange = _originalState;

            // Positions are changed only when the restored state is manual; restoring to
            // auto-arrange just sets the flag.
            if (!reactionArea.IsAutoArrange) {
                // remove all reaction positions, except those in sticky reactions
                var positionsToRemove = new List<Position>();
                // Positions are collected first and removed in a second loop, so the collection
                // being enumerated is not changed during the loop.
                foreach (var position1 in reactionArea.Positions) {
                    var def = reactionArea.FindReactionDefinitionForPosition(position1);
                    // A position with no reaction definition counts as non-sticky and is removed;
                    // positions of sticky definitions stay in place.
                    if ((def == null) || (!def.IsSticky)) {
                        positionsToRemove.Add(position1);
                    }
                }
                foreach (var position in positionsToRemove) {
                    reactionArea.RemovePosition(position);
                }

                // and re-add the original positions
                foreach (var position1 in _reactionPositionsSave) {
                    reactionArea.AddPosition(position1);
                }

                // rearrange all positions
                reactionArea.RearrangePositions(null);
            }

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, reactionArea, this);
        }

        public override void RedoExecute() {

            var reactionArea = TheReactionArea;

            reactionArea.IsAutoArrange = _modifiedState;

            DoExecute(reactionArea);

            _appController.NotifyDataChanged(DataChangedEvents.DataChanged, reactionArea, this);
        }

        private ReactionArea TheReactionArea {
            get {
                return _appController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            }
        }

        /// <summary>
        /// Does nothing while auto-arrange is off, so the kept list and the layout stay as they
        /// are.
        /// </summary>
        private void DoExecute(ReactionArea reactionArea) {
            if (reactionArea.IsAutoArrange) {

                _reactionPositionsSave.Clear();
                foreach (var p in reactionArea.Positions) {
                    var definition = reactionArea.FindReactionDefinitionForPosition(p);

                    if ((definition == null) || (!definition.IsSticky))
                        _reactionPositionsSave.Add(p);
                }

                foreach (var p in _reactionPositionsSave) {
                    reactionArea.RemovePosition(p);
                }

                // rearrange the positions for the other plates
                if (_reactionPositionsSave.Count > 0) {
                    // Rearranging starts at the first position of the plate that held the first
                    // removed position. For example, if two non-sticky positions on one plate were
                    // removed, it starts at that plate's Positions[0]. The Count check is needed
                    // because with nothing removed there is no plate to start from.
                    reactionArea.RearrangePositions(_reactionPositionsSave[0].Plate.Positions[0]);
                }
            }
        }
    }
}
