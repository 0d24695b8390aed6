/*
 * Deletes storage definitions unless a manual special fluid transport that resets reaction content
 * points at them. CanDelete splits the selection into accepted definitions, kept in
 * ReactionsToDelete and the deletable list, and refused ones, which set a single shared reason.
 * GetUndoableDeletionCommand builds one removal per accepted definition through the overridable
 * GetDefinitionRemoveUndoableCommand and groups them in one collection.
 */
using System.Collections.Generic;
using System.Linq;

using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Common.UndoManager;
using Draviza.Common.Texts;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    public class StorageDefinitionDeleteCommand : DeleteItemBaseCommand
    {
        /// <summary>
        /// Protected so that project-specific subclasses can read the accepted definitions.
        /// </summary>
        protected List<StorageDefinition> ReactionsToDelete = new List<StorageDefinition>();

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ReactionDefinitionDeleteCommand");

        public StorageDefinitionDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        public override bool CanDelete()
        {
            bool result = false;

            foreach (ModelBase selectedItem in AllSelectedItems)
            {
                if (selectedItem is StorageDefinition)
                {
                    StorageDefinition definitionToDelete = selectedItem as StorageDefinition;
                    // The object casts force a reference comparison, so a definition counts as
                    // referenced only if a transport points at that exact instance.
                    bool isUsed = ApplicationController.GetCurrentProject().ManualFluidTransportRepository.FluidTransports.Where((FluidTransport ft) => (ft is SpecialFluidTransportResetReactionContentCommand && ((object)(ft as SpecialFluidTransportResetReactionContentCommand).ReactionToReset == (object)definitionToDelete))).Any();
                    if (isUsed)
                    {
                        if (_unableToDeleteReason == string.Empty)
                            _unableToDeleteReason = _moduleTexts.GetText("ReactionIsReferencedByResetReactionContentCommandMsg", "One or more reactions are referenced by special fluid transport commands. Please delete these special transport commands before you can delete the reaction(s).");
                    }
                    else
                    {
                        // Example: with three selected definitions of which one is referenced, two
                        // are accepted, result is true and the reason text is set, so
                        // HasPartlyErrors reports the partial refusal.
                        result = true;
                        ReactionsToDelete.Add(selectedItem as StorageDefinition);
                    }
                }
            }

            if (ReactionsToDelete.Count > 0)
                AddDeletableItems(ReactionsToDelete);

            return result;
        }

        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection cmdColl = new CUndoableCommandCollection();

            CUndoableCommand removeCmd;
            foreach (StorageDefinition reactionToDelete in ReactionsToDelete)
            {
                removeCmd = GetDefinitionRemoveUndoableCommand(reactionToDelete);
                cmdColl.AddCommand(removeCmd);
                // Each single step stays silent, and notification is left to whoever runs the
                // collection.
                removeCmd.ShouldNotify = false;
            }

            return cmdColl;
        }

        /// <summary>
        /// Override this to define a project specific command for storage definition deletion.
        /// </summary>
        /// <param name="definition"></param>
        /// <returns></returns>
        protected virtual CUndoableCommand GetDefinitionRemoveUndoableCommand(StorageDefinition definition)
        {
            return new StorageRemoveUCmd(definition, this.ApplicationController);
        }
    }
}
