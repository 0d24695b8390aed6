/*
 * Turns a set of positions into a sticky reaction definition by composing two undoable
 * sub-commands: one adds the positions through a FunctionalAreaAddPositionsCommand built with a
 * fresh ReactionArea, and the other creates the reaction definition, which is then marked sticky
 * with manual orientation and given the positions. Execute first rejects any position that already
 * has a fluid transport in either direction or already belongs to a reaction definition. Undo runs
 * the sub-commands' undos in reverse order, redo replays them in the original order, and each step
 * sends a single data-changed notice when doNotify is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.Exceptions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    /// <summary>
    /// A command to create for instance a sticky by clicking the sticky plus button.
    /// </summary>
    public class ReactionCreateStickyCommand : CUndoableCommand
    {
        #region privates
        IApplicationController _appController;
        List<Position> _positions;
        FunctionalAreaAddPositionsCommand _functionalAreaPositionsCommand;
        ReactionCreateUUCommand _reactionCreateUUCommand;
        bool _doNotify = true;
        #endregion
        /// <summary>
        /// Initializes a new instance of the <see cref="ReactionCreateStickyCommand"/> class.
        /// </summary>
        /// <param name="appController">The app controller.</param>
        /// <param name="positions">The positions.</param>
        public ReactionCreateStickyCommand(IApplicationController appController, IEnumerable<Position> positions, bool doNotify = true)
        {
            _appController = appController;
            // The positions are copied into a list, so later changes to the caller's sequence do
            // not affect this command.
            _positions = new List<Position>(positions);
            _doNotify = doNotify;
        }

        public override void Execute()
        {
            // Every position is checked before anything is changed, so a
            // PositionAlreadyUsedException leaves the project untouched.
            foreach (Position p in _positions)
            {
                if (_appController.GetCurrentProject().FindFluidTransportsForPosition(p, FluidTransportDirection.Both).Count > 0)
                {
                    throw new PositionAlreadyUsedException("fluidTransportAlreadyExistsForPosition");
                }
                ReadOnlyCollection<PositionGroup> groups = p.PositionGroups;
                int reactionDefCount =  groups.Where(pg => pg is ReactionDefinition).Count();
                if (reactionDefCount > 0)
	            {
                    throw new PositionAlreadyUsedException("stickyReactionAlreadyExistsForPosition");
	            }
            }

            // The positions are rewrapped as a ModelBase list because the functional-area command
            // takes read-only ModelBase items.
            List<ModelBase> modelBaseList = new List<ModelBase>();
            foreach (Position p in _positions)
            {
                modelBaseList.Add(p);
            }
            _functionalAreaPositionsCommand = new FunctionalAreaAddPositionsCommand(
                new ReactionArea(), modelBaseList.AsReadOnly(), _appController, false, false);
            _functionalAreaPositionsCommand.Execute();
            _reactionCreateUUCommand = new ReactionCreateUUCommand(_appController);
            //do not notify from ReactionCreateUUCommand
            _reactionCreateUUCommand.ShouldNotify = false;
            _reactionCreateUUCommand.Execute();
            // The sticky flags and the positions are applied directly to the created definition,
            // outside both sub-commands, and RedoExecute does not repeat these settings itself.
            ReactionDefinition createdDef = _reactionCreateUUCommand.CreatedDefinition as ReactionDefinition;
            createdDef.IsSticky = true;
            createdDef.IsManualOrientation = true;
            createdDef.AddPositionRange(_positions);
            if(_doNotify)
            {
                // Only the general DataChanged event is raised, with no hint and no list of
                // changed items.
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged);
            }
        }
        /// <inheritdoc />
        public override void UndoExecute()
        {
            // Undone in reverse order of Execute: the reaction creation is undone first, then the
            // addition of the positions to the functional area.
            _reactionCreateUUCommand.UndoExecute();
            _functionalAreaPositionsCommand.UndoExecute();
            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged);
            }
        }
        /// <inheritdoc />
        public override void RedoExecute()
        {
            _functionalAreaPositionsCommand.RedoExecute();
            _reactionCreateUUCommand.RedoExecute();
            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged);
            }
        }

        /// <summary>
        /// exposes the instance that is created in this command.
        /// </summary>
        /// <value>The created reaction.</value>
        /// <remarks>Work-around for custom redo commands
        /// method returns CreatedDefinition as ReactionDefinition</remarks>
        public ReactionDefinition CreatedReaction
        {
            get
            {
                // The sub-command is only created in Execute, so reading this property before
                // Execute throws a NullReferenceException.
                return _reactionCreateUUCommand.CreatedDefinition as ReactionDefinition;
            }
        }
    }
}
