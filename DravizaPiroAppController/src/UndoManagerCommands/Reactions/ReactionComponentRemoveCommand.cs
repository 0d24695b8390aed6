/*
 * Removes a reaction component through the storage component removal. It turns on highlighting on
 * undo and redo, and rearranges positions through the content area cast to ReactionArea.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;


namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionComponentRemoveCommand : StorageComponentRemoveUCmd
    {
        public ReactionComponentRemoveCommand(IApplicationController appController, StorageComponent componentToRemove, object sender) : base(appController, componentToRemove, sender)
        {
            this.ShouldHighlightComponent = true;
        }

        /// <summary>
        /// The base class calls this after removal, on undo and on redo.
        /// </summary>
        protected override void RearrangeAreaPositions()
        {
            (StorageDefinition.ContentArea as ReactionArea).RearrangePositions(null);
        }
    }
}
