/*
 * Lets edits to a reaction definition's settings be undone and redone. ReactionDataStore copies
 * the display name, the mix-dispensation flag, three offsets and two multidispensing flags into
 * and out of a ReactionDefinition. ReactionUpdateCommand expects the edit to be on the reaction
 * already: it holds the caller's pre-edit store plus a store taken from the edited reaction in its
 * constructor. Execute only does follow-up work, either adding a first position or rearranging
 * positions. Undo and redo write the matching store back and undo or replay the nested
 * position-adding command around it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionDataStore
    {
        public string DisplayName { get; set; }
        public bool ShouldAllowMixDispensationWithoutSamples { get; set; }
        public int SampleMultidispensationZOffset { get; set; }
        public int SampleMultidispensationXOffset { get; set; }
        public int SampleMultidispensationYOffset { get; set; }
        public bool IsReplicatesMultidispensingEnabled { get; set; }
        public bool IsComprehensiveMultidispensingEnabled { get; set; }

        public ReactionDataStore()
        {
        }

        public ReactionDataStore(ReactionDefinition reaction)
        {
            FillFrom(reaction);
        }

        public void FillFrom(ReactionDefinition reaction)
        {
            DisplayName = reaction.DisplayName;
            ShouldAllowMixDispensationWithoutSamples = reaction.ShouldAllowMixDispensationWithoutSamples;
            SampleMultidispensationXOffset = reaction.SampleMultidispensationXOffset;
            SampleMultidispensationYOffset = reaction.SampleMultidispensationYOffset;
            SampleMultidispensationZOffset = reaction.SampleMultidispensationZOffset;
            IsReplicatesMultidispensingEnabled = reaction.IsReplicatesMultidispensingEnabled;
            IsComprehensiveMultidispensingEnabled = reaction.IsComprehensiveMultidispensingEnabled;
        }

        /// <summary>
        /// Writes every stored value back, overwriting the reaction's current settings. Positions
        /// are not part of the store, so positions added by the command are undone separately.
        /// </summary>
        public void FillTo(ReactionDefinition reaction)
        {
            reaction.DisplayName = DisplayName;
            reaction.ShouldAllowMixDispensationWithoutSamples = ShouldAllowMixDispensationWithoutSamples;
            reaction.SampleMultidispensationXOffset = SampleMultidispensationXOffset;
            reaction.SampleMultidispensationYOffset = SampleMultidispensationYOffset;
            reaction.SampleMultidispensationZOffset = SampleMultidispensationZOffset;
            reaction.IsReplicatesMultidispensingEnabled = IsReplicatesMultidispensingEnabled;
            reaction.IsComprehensiveMultidispensingEnabled = IsComprehensiveMultidispensingEnabled;
        }
    }

    public class ReactionUpdateCommand : CUndoableCommand
    {
        readonly ReactionDataStore _originalStoredReaction;
        readonly ReactionDataStore _currentStoredReaction;
        readonly ReactionDefinition _currentReaction;
        readonly IApplicationController _appController;
        ReactionAddPositionsCommand _reactionAddPositionsCmd;

        public ReactionUpdateCommand(ReactionDataStore originalStoredReaction, ReactionDefinition currentReaction, IApplicationController appController)
        {
            _originalStoredReaction = originalStoredReaction;
            // Snapshot of the already edited reaction, taken here so RedoExecute can restore it
            // after UndoExecute has written the original values back.
            _currentStoredReaction = new ReactionDataStore(currentReaction);
            _currentReaction = currentReaction;
            _appController = appController;
        }

        public override void Execute()
        {
            // Runs only when the mix-dispensation flag went from off to on, the reaction has no
            // positions and IsSticky is set. For example, a sticky reaction with zero positions
            // whose flag goes from false to true gets one free position from its area.
            if (!_originalStoredReaction.ShouldAllowMixDispensationWithoutSamples &&
                _currentReaction.ShouldAllowMixDispensationWithoutSamples &&
                _currentReaction.Positions.Count < 1 &&
                _currentReaction.IsSticky)
            {
                // the reaction was only added, if the current reaction does not have any positions (if it has, we assume only multidispensation is changed)
                ReactionArea area = (_currentReaction.ContentArea as ReactionArea);
                // get next free reaction position to see if it makes sense to update the reaction
                Position freePos = area.GetNextFreePosition();
                // A null free position ends Execute with an exception before any position is added
                // or any notification is raised.
                if (freePos == null)
                    throw new Exception("NotEnoughReactionPositionsLeft"); // will never be thrown b/c this BC calls the FluidTransport in an exclusive sim step

                _reactionAddPositionsCmd = new ReactionAddPositionsCommand(new List<Position>() { freePos },
                                                                           _currentReaction,
                                                                           _appController);
                // The nested command follows this command's notification setting.
                _reactionAddPositionsCmd.ShouldNotify = ShouldNotify;
                _reactionAddPositionsCmd.Execute();

            }

            // if the user turns OFF mix multidisp., the rearrangement is done before (about line 200 in ReactionView)
            if (_originalStoredReaction.ShouldAllowMixDispensationWithoutSamples &&
                !_currentReaction.ShouldAllowMixDispensationWithoutSamples)
            {
                // rearrange positions, so that positions with multidispensing source well last
                _currentReaction.RearrangePositions();
            }
            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentReaction, this, false);
        }

        public override void UndoExecute()
        {
            // Added positions are undone before the original settings are written. Redo uses the
            // reverse order: it writes the settings first, then re-adds the positions.
            if (_reactionAddPositionsCmd != null)
            {
                _reactionAddPositionsCmd.UndoExecute();
            }
            _originalStoredReaction.FillTo(_currentReaction);
            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentReaction, this, false);
        }

        public override void RedoExecute()
        {
            _currentStoredReaction.FillTo(_currentReaction);
            if (_reactionAddPositionsCmd != null)
            {
                _reactionAddPositionsCmd.RedoExecute();
            }
            if (ShouldNotify)
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _currentReaction, this, false);
        }
    }
}
