/*
 * Creates a new reaction definition and adds the given sample group to it as a component, as one
 * undoable step. Execute builds and runs a ReactionCreateUUCommand with its notifications
 * suppressed, then a ReactionComponentCreateCommand for the created reaction. Both sub-commands
 * are kept, so UndoExecute can reverse them in opposite order and RedoExecute can replay them in
 * forward order on the same objects. When ShouldNotify is set, each step ends with a data-changed
 * event carrying the reaction, followed by a selection-changed event.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionCreateFromSampleGroupCommand : CUndoableCommand
    {
        #region Variables

        private IApplicationController _appController = null;
        private SampleGroup _sampleGroup = null;

        private ReactionCreateUUCommand _reactionCreateUUCommand = null;
        private ReactionComponentCreateCommand _componentCommand = null;
        #endregion

        #region Constructor and Methods

        public ReactionCreateFromSampleGroupCommand(SampleGroup sampleGroup, IApplicationController appCtrl)
        {
            _appController = appCtrl;
            _sampleGroup = sampleGroup;
        }

        public override void Execute()
        {
            _reactionCreateUUCommand = new ReactionCreateUUCommand(_appController);
            _reactionCreateUUCommand.ShouldNotify = false;
            _reactionCreateUUCommand.Execute();

            // The component command needs this reaction, so creation must finish first.
            ReactionDefinition reaction = _reactionCreateUUCommand.CreatedDefinition as ReactionDefinition;

            _componentCommand = new ReactionComponentCreateCommand(_appController, reaction, false, _sampleGroup);
            _componentCommand.Execute();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionAdded,
                    reaction.GetList(), null, this, false);
                _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, this, false);
            }
        }

        public override void UndoExecute()
        {
            // The component is removed before the reaction it belongs to.
            _componentCommand.UndoExecute();
            _reactionCreateUUCommand.UndoExecute();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionRemoved, 
                    null, _reactionCreateUUCommand.CreatedDefinition.GetList(), this, false);
                _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, this, false);
            }
        }

        public override void RedoExecute()
        {
            _reactionCreateUUCommand.RedoExecute();
            _componentCommand.RedoExecute();

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ReactionAdded,
                    _reactionCreateUUCommand.CreatedDefinition.GetList(), null, this, false);
                _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, null, this, false);
            }
        }

        #endregion

        #region Properties

        public ReactionDefinition CreatedReaction
        {
            get
            {
                if (_reactionCreateUUCommand != null)
                {
                    // Null until Execute has run, and also when the created definition is not a
                    // ReactionDefinition.
                    return (_reactionCreateUUCommand.CreatedDefinition) as ReactionDefinition;
                }
                return null;
            }
        }

        #endregion
    }
}
