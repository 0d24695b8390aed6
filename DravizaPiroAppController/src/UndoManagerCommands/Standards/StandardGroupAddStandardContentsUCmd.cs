/*
 * Adds the positions of a set of standard contents' wells to a standard group as one undoable
 * step. Execute records the current selection and, when the project has a ReactionArea, runs a
 * store sub-command for the reaction definitions before adding any position. It then rearranges
 * the reaction area, selects the group with the selection command's own notice turned off, and
 * raises a SamplesAddedToGroup notice listing the added positions. Undo removes those positions,
 * restores the recorded selection and undoes the store sub-command; redo repeats the additions and
 * the rearrangement without storing again.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    public class StandardGroupAddStandardContentsUCmd: CUndoableCommand
    {
        private IApplicationController _applicationController;
        private List<StandardContent> _standardContentsToAdd;
        private StandardGroup _standardGroup;
        /// <summary>
        /// Filled by Execute and refilled by each redo; undo reads it both to remove the positions
        /// and as the removed-items list of its notice.
        /// </summary>
        private List<Position> _positionsOfStandardContents = new List<Position>();
        private SelectedElementsHelper _selectedElementsHelper;
        private ReactionDefinitionsStoreCommand _reactionsStoreCommand;

        public StandardGroupAddStandardContentsUCmd(IApplicationController appCtrl, IEnumerable<StandardContent> contentsToAdd, StandardGroup standardGroup)
        {
            _applicationController = appCtrl;
            _standardGroup = standardGroup;
            // Materialized once, so Execute and every redo walk the same contents even if the
            // source sequence is lazy or changes later.
            _standardContentsToAdd = contentsToAdd.ToList();
            _selectedElementsHelper = new SelectedElementsHelper(appCtrl);
        }

        public override void Execute()
        {
            _selectedElementsHelper.StoreSelectedElements();
            ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if (reactionArea != null)
            {
                _reactionsStoreCommand = new UndoManagerCommands.Reactions.ReactionDefinitionsStoreCommand(_applicationController);
                // Runs before any position is added and before RearrangePositions, so the state it
                // captures comes before this command's changes; UndoExecute later calls its
                // UndoExecute.
                _reactionsStoreCommand.Execute();
            }
            foreach (StandardContent content in _standardContentsToAdd)
            {
                _standardGroup.AddPosition(content.Well.Position);
                _positionsOfStandardContents.Add(content.Well.Position);
            }
            if (reactionArea != null)
            {
                // Only runs when a reaction area exists, matching the store step above.
                reactionArea.RearrangePositions();
            }
            // Selects the standard group; its own notice is off, which leaves the single notice
            // below.
            SelectAndDeselectItemCommand selectDeselectCmd = new SelectAndDeselectItemCommand(_applicationController, _standardGroup, false, this);
            selectDeselectCmd.ShouldNotify = false;
            selectDeselectCmd.Execute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.SamplesAddedToGroup, _positionsOfStandardContents, null, this);
            }
        }

        public override void UndoExecute()
        {
            foreach (Position position in _positionsOfStandardContents)
            {
                _standardGroup.RemovePosition(position);
            }
            _selectedElementsHelper.RestoreSelectedElements();
            // The store command is null when no reaction area existed at Execute, and this step is
            // then skipped.
            if (_reactionsStoreCommand != null)
            {
                _reactionsStoreCommand.UndoExecute();
            }

            if (ShouldNotify)
            {
                // The removed positions go in the second list argument and the added list is null,
                // the reverse of the notice Execute sends.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.SamplesRemovedFromGroup, null, _positionsOfStandardContents, this);
            }
        }

        public override void RedoExecute()
        {
            _positionsOfStandardContents.Clear();
            foreach (StandardContent content in _standardContentsToAdd)
            {
                _standardGroup.AddPosition(content.Well.Position);
                // Positions are collected afresh on each redo, so the list holds each one once.
                _positionsOfStandardContents.Add(content.Well.Position);
            }
            SelectAndDeselectItemCommand selectDeselectCmd = new SelectAndDeselectItemCommand(_applicationController, _standardGroup, false, this);
            selectDeselectCmd.ShouldNotify = false;
            selectDeselectCmd.Execute();
            // The reaction area is looked up again, and the store command is not rerun, so an undo
            // after a redo still uses the state captured by the first Execute.
            ReactionArea reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if ( reactionArea != null)
            {
                reactionArea.RearrangePositions();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                DataChangedHint.SamplesAddedToGroup, _positionsOfStandardContents, null, this);
            }
        }


    }
}
