using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    /// <summary>
    /// Removes a reaction like a storage definition. A sticky reaction owns its wells, so they
    /// leave the reaction area with it; a movable reaction only gives its wells back to the area,
    /// whose other reactions are then rearranged. Undo restores all reaction positions as they
    /// were.
    /// </summary>
    public class ReactionRemoveCommand : StorageRemoveUCmd
    {
        private readonly ReactionDefinition _reaction;
        private ReactionDefinitionsStoreCommand _storeCommand;

        /// <param name="reaction">The reaction definition to remove.</param>
        /// <param name="applicationController">The application controller.</param>
        public ReactionRemoveCommand(StorageDefinition reaction, IApplicationController applicationController)
            : base(reaction, applicationController)
        {
            _reaction = (ReactionDefinition)reaction;
        }

        protected override DataChangedHint RemovedHint
        {
            get { return DataChangedHint.ReactionRemoved; }
        }

        protected override DataChangedHint AddedHint
        {
            get { return DataChangedHint.ReactionAdded; }
        }

        public override void Execute()
        {
            _storeCommand = new ReactionDefinitionsStoreCommand(ApplicationController);
            _storeCommand.ShowErrorMessages = false;
            _storeCommand.Execute();

            RemoveReaction(false);
        }

        public override void UndoExecute()
        {
            base.UndoExecute();
            _storeCommand.UndoExecute();
        }

        public override void RedoExecute()
        {
            _storeCommand.RedoExecute();
            RemoveReaction(true);
        }

        private void RemoveReaction(bool isRedo)
        {
            if (!_reaction.IsSticky)
            {
                _reaction.ClearPositions();
            }

            if (isRedo)
                base.RedoExecute();
            else
                base.Execute();

            ReactionArea reactionArea = ApplicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if (reactionArea != null)
            {
                reactionArea.RearrangePositions(null);
            }
        }
    }
}
