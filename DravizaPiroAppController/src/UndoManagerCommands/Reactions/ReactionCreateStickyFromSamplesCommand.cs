/*
 * Creates a sticky reaction from a set of samples or positions in two steps. First a child
 * SampleGroupAddCommand groups the positions, then a child
 * ReactionCreateStickyFromSampleGroupCommand builds the reaction from that new group at the target
 * position. Both children run with notifications off, so only this command reports the change,
 * once. Undo takes the children back in reverse order and redo replays them forward, so the group
 * always exists while the reaction that depends on it does.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using System.Collections.ObjectModel;
using Draviza.Piro.AppController.Interfaces;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionCreateStickyFromSamplesCommand : CUndoableCommand
    {
        private IApplicationController _appController;
        private Position _targetPosition;
        private ReactionCreateStickyFromSampleGroupCommand _createStickyReactionFromGroupCommand;
        private SampleGroupAddCommand _addSampleGroupCommand;
        private SampleGroup _newSampleGroup;
        private ReactionDefinition _createdReaction;
        private List<Position> _positions = new List<Position>();
        private bool _doNotify = true;
        /// <summary>
        /// Each Sample is turned into its well's Position. Items that are neither Sample nor
        /// Position are skipped without error, so an input with only other types yields an empty
        /// position list.
        /// </summary>
        public ReactionCreateStickyFromSamplesCommand(IApplicationController appController, ReadOnlyCollection<ModelBase> positions, Position targetPosition, bool doNotify = true)
        {
            _appController = appController;
            foreach (ModelBase modelBase in positions)
            {
                if (modelBase is Sample)
                {
                    _positions.Add(((modelBase as Sample).Well).Position);
                }
                else if (modelBase is  Position)
                {
                    _positions.Add(modelBase as Position);
                }
            }
            _targetPosition = targetPosition;
            _doNotify = doNotify;
        }

        public override void Execute()
        {
            // The child commands are built fresh in Execute rather than in the constructor, so
            // they see the project as it is now. Undo and redo then reuse these same instances.
            _addSampleGroupCommand = new SampleGroupAddCommand(_positions, false);
            _addSampleGroupCommand.Execute();
            // The reaction command below needs the group object created here, so this ordering is
            // required.
            _newSampleGroup = _addSampleGroupCommand.AddedSampleGroup;

            _createStickyReactionFromGroupCommand = new ReactionCreateStickyFromSampleGroupCommand(_appController, _newSampleGroup, _targetPosition, false);
            _createStickyReactionFromGroupCommand.Execute();
            _createdReaction = _createStickyReactionFromGroupCommand.CreatedReaction;
            ReactionDefinition createdReaction = _createStickyReactionFromGroupCommand.CreatedReaction;

            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
            }

            // The new reaction becomes selected whether or not _doNotify is set. Undo does not
            // change the selection back.
            var changeSelection = new SelectAndDeselectItemCommand(_appController, createdReaction, false, this);
            changeSelection.Execute();
        }

        public override void UndoExecute()
        {
            // The reaction is taken back before its source group, the reverse of Execute.
            _createStickyReactionFromGroupCommand.UndoExecute();
            _addSampleGroupCommand.UndoExecute();

            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
            }
        }

        public override void RedoExecute()
        {
            // The group is restored before the reaction that was built from it.
            _addSampleGroupCommand.RedoExecute();
            _createStickyReactionFromGroupCommand.RedoExecute();

            if (_doNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, false);
            }
        }

        /// <summary>
        /// Null until Execute has run. It holds the reaction created by the child command.
        /// </summary>
        public ReactionDefinition CreatedReaction
        {
            get
            {
                return _createdReaction;
            }
            set
            {
                _createdReaction = value;
            }
        }
    }
}
