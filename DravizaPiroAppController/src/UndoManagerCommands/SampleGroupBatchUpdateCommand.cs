using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    /// <summary>
    /// Adds samples to a sample group and removes others from it in one step, then rearranges the
    /// reactions (which take their wells from the groups' samples). Undo restores the group's
    /// positions and the reaction positions as they were.
    /// </summary>
    public class SampleGroupBatchUpdateCommand : CUndoableCommand
    {
        private readonly IApplicationController _applicationController;
        private readonly SampleGroup _sampleGroup;
        private readonly List<Sample> _samplesToAdd;
        private readonly List<Sample> _samplesToRemove;

        private List<Position> _oldPositions;
        private ReactionDefinitionsStoreCommand _reactionStoreCommand;

        /// <param name="samplesToAdd">Samples to add to the group; null for none.</param>
        /// <param name="sampleGroup">The group to update.</param>
        /// <param name="samplesToRemove">Samples to take out of the group; null for none.</param>
        /// <param name="applicationController">The application controller.</param>
        public SampleGroupBatchUpdateCommand(IEnumerable<Sample> samplesToAdd, SampleGroup sampleGroup, IEnumerable<Sample> samplesToRemove, IApplicationController applicationController)
        {
            _samplesToAdd = samplesToAdd == null ? new List<Sample>() : samplesToAdd.ToList();
            _samplesToRemove = samplesToRemove == null ? new List<Sample>() : samplesToRemove.ToList();
            _sampleGroup = sampleGroup;
            _applicationController = applicationController;
            ShouldShowNotEnoughReactionPositionsLeftWarningMessage = true;
        }

        /// <summary>
        /// Whether the user is warned when the reactions have fewer wells than samples afterwards.
        /// </summary>
        public bool ShouldShowNotEnoughReactionPositionsLeftWarningMessage { get; set; }

        public override void Execute()
        {
            _oldPositions = _sampleGroup.Positions.ToList();

            _reactionStoreCommand = null;
            if (_applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>() != null)
            {
                _reactionStoreCommand = new ReactionDefinitionsStoreCommand(_applicationController);
                _reactionStoreCommand.Execute();
            }

            foreach (Sample sample in _samplesToRemove)
            {
                _sampleGroup.RemovePosition(sample.Well.Position);
            }
            foreach (Sample sample in _samplesToAdd)
            {
                if (!_sampleGroup.Positions.Contains(sample.Well.Position))
                {
                    _sampleGroup.AddPosition(sample.Well.Position);
                }
            }

            if (_reactionStoreCommand != null)
            {
                _reactionStoreCommand.ShowErrorMessages = ShouldShowNotEnoughReactionPositionsLeftWarningMessage;
                _reactionStoreCommand.RearrangePositions();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesAddedToGroup,
                    _samplesToAdd, _samplesToRemove, this);
            }
        }

        public override void UndoExecute()
        {
            _sampleGroup.ClearPositions();
            _sampleGroup.AddPositionRange(_oldPositions);

            if (_reactionStoreCommand != null)
            {
                _reactionStoreCommand.UndoExecute();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesRemovedFromGroup,
                    _samplesToRemove, _samplesToAdd, this);
            }
        }
    }
}
