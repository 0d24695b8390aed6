using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;

namespace Draviza.Piro.AppController.UndoManagerCommands.ReactionCreateUndoableCommands
{
    /// <summary>
    /// Command for creating a reaction on a given reaction area.
    /// </summary>
    public class ReactionCreateReactionAreaAndReactionOnSelectedPositionsCmd : CUndoableCommand
    {
        private List<Position> _reactionTargets;
        private List<ModelBase> _reactionSources;
        private CUndoableCommandCollection _commandCollection = new CUndoableCommandCollection();
        private IApplicationController _applicationController;
        private ReactionDefinition _createdReaction;
        private AreaOrientation _areaOrientation;

        /// <summary>
        /// Creates the ReactionCreateReactionAreaAndReactionOnSelectedPositionsCmd.
        /// </summary>
        /// <param name="reactionSources"> The positions on the plate from which wells are to be taken. </param>
        /// <param name="reactionTargets"> The targets. The virtual position collection. </param>
        /// <param name="areaOrientation"> The orientation of the reaction, it must be portrait or landscape and not undefined. </param>
        /// <param name="applicationController"> The application controller. </param>
        public ReactionCreateReactionAreaAndReactionOnSelectedPositionsCmd(IEnumerable<ModelBase> reactionSources, IEnumerable<Position> reactionTargets
            , AreaOrientation areaOrientation, IApplicationController applicationController)
        {
            // ToList on a null argument throws here, so the null checks in Execute can only catch
            // an empty list.
            _reactionTargets = reactionTargets.ToList();
            _reactionSources = reactionSources.ToList();

            _applicationController = applicationController;
            _areaOrientation = areaOrientation;
        }
        
        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {

            if (_reactionSources == null || _reactionSources.Count == 0)
                throw new ArgumentException("ReactionSources is null or empty.");
            if (_reactionTargets == null || _reactionTargets.Count == 0)
                throw new ArgumentException("ReactionTargets is null or empty.");

            // Check if target positions already have a FunctionalArea
            foreach (Position p in _reactionTargets)
            {
                // The check runs before anything is created, so a rejected target leaves the plate
                // unchanged.
                if (p.FunctionalArea != null)
                {
                    // We cannot create reactions if the target positions already have FunctionalAreas, so
                    // we provide the UI with a specific exception
                    throw new ReactionCreateException("TargetPositionsAlreadyHaveFunctionalArea");
                }
            }

            ReactionCreateStickyCommand createReact = new ReactionCreateStickyCommand(_applicationController, _reactionTargets, false);
            // The sticky command executes at once because the created reaction is needed to build
            // the following commands.
            createReact.Execute();
            _createdReaction = createReact.CreatedReaction;
            // Setting IsManualOrientation happens outside any child command, so undo and redo of
            // the collection do not restore it.
            _createdReaction.IsManualOrientation = false;
            _commandCollection.AddCommand(createReact);

            var addSourcesCommand = new ReactionAddSourcesToStickyReactionFromGUICommand(_createdReaction, _reactionSources, _applicationController);
            addSourcesCommand.ShouldNotify = false;

            try
            {
                addSourcesCommand.Execute();
            }
            catch (Exception)
            {
                // Only the creation command is in the collection at this point, so the rollback
                // removes the new reaction before the exception is rethrown.
                _commandCollection.UndoExecute();
                throw;
            }
            _commandCollection.AddCommand(addSourcesCommand);
            
            //Calculate direction
            var updateOrderingCommand = new ReactionUpdateOrderingCommand(_applicationController, _createdReaction, _areaOrientation, 
                _createdReaction.VerticalDirection, _createdReaction.HorizontalDirection);
            updateOrderingCommand.ShouldNotify = false;
            updateOrderingCommand.Execute();
            _commandCollection.AddCommand(updateOrderingCommand);

            if (ShouldNotify)
            {
                // Execute reports the created reaction, while RedoExecute reports the target
                // positions under the same hint.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionAdded,
                    _createdReaction.GetList(), null, this, false);
            }
        }

        /// <summary>
        /// Undoes the command.
        /// </summary>
        public override void UndoExecute()
        {
            _commandCollection.UndoExecute();
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MultipleItemsDeleted,
                    null, _reactionTargets, this, false);
            }

            // Undo selects the source items again, and this selection does not depend on
            // ShouldNotify.
            SelectAndDeselectItemCommand selectCmd =
                new SelectAndDeselectItemCommand(_applicationController, _reactionSources, false, this);
            selectCmd.Execute();
        }

        /// <summary>
        /// Redoes the command.
        /// </summary>
        public override void RedoExecute()
        {
            _commandCollection.RedoExecute();
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionAdded, _reactionTargets, null, this, false);

            }
        }

    }
}
