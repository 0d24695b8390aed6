/*
 * Specializes the storage-component update command for reaction areas. It keeps the base Execute,
 * Undo and Redo flow and turns on highlighting. It swaps in reaction-specific position
 * rearranging, a reaction-specific change hint and a reaction-definitions store command.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using System.Collections.Generic;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionComponentUpdateCommand : StorageComponentUpdateUCmd
    {
        public ReactionComponentUpdateCommand(Draviza.Piro.Domain.FunctionalAreas.StorageComponent unmodifiedComponent, Draviza.Piro.Domain.FunctionalAreas.StorageComponent modifiedComponent, IApplicationController appController): base (unmodifiedComponent, modifiedComponent, appController)
        {
            // Lets the base command highlight the component's new source whenever an update
            // changes that source.
            this.ShouldHighlightComponent = true;
        }

        /// <summary>
        /// Casts the content area to ReactionArea, so the definition must belong to a reaction
        /// area; the result of RearrangePositions is not checked and no warning dialog is shown
        /// here.
        /// </summary>
        protected override void RearrangePositionsOfArea()
        {
            ((ReactionArea)ModifiedComponent.Definition.ContentArea).RearrangePositions(null);
        }

        protected override void SendDataChangedEvent()
        {
            if (ShouldNotify)
            {
                AppController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionComponentUpdated, new List<object> { ModifiedComponent }, null, this, false);
            }
        }

        /// <summary>
        /// The base command calls this at the start of Execute and of UndoExecute.
        /// </summary>
        protected override CUndoableCommand GetStoreUCmd()
        {
            return new ReactionDefinitionsStoreCommand(AppController);
        }
    }
}
