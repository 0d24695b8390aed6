using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    /// <summary>
    /// Command for deleting reaction components
    /// from the reaction.
    /// </summary>
    public class ReactionComponentDeleteCommand : DeleteItemBaseCommand
    {
        /// <summary>
        /// The list is filled by CanDelete and read by GetUndoableDeletionCommand, so CanDelete
        /// must be called first; calling CanDelete twice adds the same components again.
        /// </summary>
        private List<ReactionComponent> _componentsToDelete = new List<ReactionComponent>();

        /// <summary>
        /// Creates the ReactionComponentDeleteCommand object.
        /// </summary>
        /// <param name="appCtrl"> The application controller. </param>
        /// <param name="allSelected"> All selected items. </param>
        public ReactionComponentDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        /// <summary>
        /// Checks whether some reaction components can at all be deleted.
        /// All selected reaction components are collected for deletion.
        /// </summary>
        /// <returns> True if some reaction components can be deleted, false otherwise. </returns>
        public override bool  CanDelete()
        {
            bool deleteExists = false;
            foreach (ModelBase selected in AllSelectedItems)
            {
                //filter all the reaction components
                if (selected is ReactionComponent)
                {
                    var reactionComponent = selected as ReactionComponent;
                    //we want to delete all the requested reaction
                    //components
                    deleteExists = true;
                    // The components are gathered first and then registered as one batch through
                    // AddDeletableItems.
                    _componentsToDelete.Add(reactionComponent);
                }
            }

            if(_componentsToDelete.Count > 0)
                AddDeletableItems(_componentsToDelete);

            return deleteExists;
        }

        /// <summary>
        /// Gets the undoable deletion command.
        /// </summary>
        /// <returns> The undoable deletion command. </returns>
        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection coll = new CUndoableCommandCollection();

            foreach (ReactionComponent c in _componentsToDelete)
            {
                // Each removal is a separate child command passed this, so a single undo of the
                // collection restores all deleted components.
                var deleteCmd = new ReactionComponentRemoveCommand(ApplicationController, c, this);
                coll.AddCommand(deleteCmd);
                // ShouldNotify is cleared after the child is added to the collection; the children
                // stay silent even though the collection does not set ShouldNotify itself.
                deleteCmd.ShouldNotify = false;
            }
            
            return coll;
        }


    }
}
