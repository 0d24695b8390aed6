/*
 * Removes a set of reactions as one undoable step by wrapping one per-reaction removal command for
 * each reaction in a command collection built in the constructor. Execute and RedoExecute run or
 * replay that collection, select the project's reaction area (or the project when none is found)
 * and send a single ReactionRemoved notification. UndoExecute restores the reactions, reselects
 * them and sends ReactionAdded.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    /// <summary>
    /// Command for deleting/undo deleting/redo deleting multiple reactions.
    /// </summary>
    public class ReactionsRemoveCommand : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private List<ReactionDefinition> _reactions;
        /// <summary>
        /// Built once in the constructor and reused by Execute, UndoExecute and RedoExecute, so
        /// undo and redo act on the same child commands.
        /// </summary>
        private CUndoableCommandCollection _commandCollection;

        /// <summary>
        /// Creates the ReactionsRemoveCommand object.
        /// </summary>
        /// <param name="reactionList"> The collection of reactions to delete. </param>
        /// <param name="applicationController"> The application controller. </param>
        public ReactionsRemoveCommand(IEnumerable<ReactionDefinition> reactionList, IApplicationController applicationController)
        {
            _applicationController = applicationController;
            // Snapshot of the reactions, used as the removed or added items in notifications and
            // as the selection on undo.
            _reactions = reactionList.ToList();
            CUndoableCommandCollection coll = new CUndoableCommandCollection();
            foreach (ReactionDefinition rd in reactionList)
            {
                var reactionRemoveCommand = new ReactionRemoveCommand(rd, applicationController);
                // Child commands stay silent so that each of Execute, UndoExecute and RedoExecute
                // sends one notification for the whole set rather than one per reaction.
                reactionRemoveCommand.ShouldNotify = false;
                coll.AddCommand(reactionRemoveCommand);
            }
            _commandCollection = coll;
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            _commandCollection.Execute();

            // Select the reaction area or the project
            ModelBase elementToSelect = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            // Without a reaction area the project itself is selected, so there is always something
            // selected once the reactions are gone.
            if (elementToSelect == null)
            {
                elementToSelect = _applicationController.GetCurrentProject();
            }
            new SelectAndDeselectItemCommand(_applicationController, elementToSelect, false, this)
            {
                // The selection change notifies only when this command does.
                ShouldNotify = ShouldNotify
            }.Execute();
            
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged
                    , DataChangedHint.ReactionRemoved, null, _reactions, this, false);
            }
        }

        /// <summary>
        /// Undoes the command.
        /// </summary>
        public override void UndoExecute()
        {
            // The reactions are restored first so that the following selection command can select
            // them.
            _commandCollection.UndoExecute();
                       
            // select the reaction, will never select the area
            new SelectAndDeselectItemCommand(_applicationController, _reactions, false, this) {ShouldNotify = false}.Execute();

            // The selection above is silent, so this ReactionAdded notice, with the reactions in
            // the added slot, is the only update the UI receives.
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged
                    , DataChangedHint.ReactionAdded, _reactions, null, this, false);
            }
        }

        /// <summary>
        /// Redoes the command.
        /// </summary>
        public override void RedoExecute()
        {
            // Same steps as Execute, except the collection is replayed with RedoExecute.
            _commandCollection.RedoExecute();

            // Select the reaction area or the project
            ModelBase elementToSelect = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if (elementToSelect == null)
            {
                elementToSelect = _applicationController.GetCurrentProject();
            }
            new SelectAndDeselectItemCommand(_applicationController, elementToSelect, false, this)
            {
                ShouldNotify = ShouldNotify
            }.Execute();
            
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged
                    , DataChangedHint.ReactionRemoved, null, _reactions, this, false);
            }
        }
    }
}
