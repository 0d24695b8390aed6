/*
 * Creates a sticky reaction at a target position from a mixed selection of reaction sources, as
 * one undoable step. Execute picks one creation command by the kinds of sources present: a sample
 * group alone, standard contents (first wrapped in a new standard group), samples or positions, or
 * none of these. Every source that is not a sample, sample group or position is then added to the
 * created reaction by a second command, and the reaction is selected. The child commands are kept
 * in fields, so UndoExecute runs them in reverse order and RedoExecute runs them in forward order.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    public class ReactionCreateStickyFromReactionSourcesCmd : CUndoableCommand
    {

        #region Variables

        private IApplicationController _applicationController = null;
        /// <summary>
        /// Copied to a new list in the constructor, so later changes to the caller's sequence do
        /// not affect the command.
        /// </summary>
        private List<ModelBase> _reactionSources = null;
        private Position _targetPosition = null;

        private CUndoableCommand _reactionCreateCommand = null;
        private ReactionDefinition _createdReaction = null;

        private ReactionAddSourcesToStickyReactionFromGUICommand _reactionAddNonSampleSourcesCommand = null;
        /// <summary>
        /// Set only in the standards branch; null elsewhere, which is what UndoExecute and
        /// RedoExecute check for.
        /// </summary>
        private StandardGroupCreateFromStandardContentsCmd _standardGroupCreateCmd = null;
        /// <summary>
        /// Copied onto the created reaction in every branch of Execute.
        /// </summary>
        private bool _isManualOrientation = true;

        #endregion

        #region Constructor and Methods

        public ReactionCreateStickyFromReactionSourcesCmd(IApplicationController appCtrl, 
            IEnumerable<ModelBase> reactionSources, Position targetPosition, bool isManualOrientation = true)
        {
            _applicationController = appCtrl;
            _reactionSources = reactionSources.ToList();
            _targetPosition = targetPosition;
            _isManualOrientation = isManualOrientation;
        }

        public override void Execute()
        {
            // Check for sample group selection.
            // We do this check first since this has higher priority
            // than standards and samples if combinations of reaction sources are made.
            if (ListCompareTools.Contains(_reactionSources, typeof(SampleGroup)) &&
                !ListCompareTools.Contains(_reactionSources, typeof(Sample)) &&
                !ListCompareTools.Contains(_reactionSources, typeof(Position)))
            {
                // Only the first sample group is passed on to the creation command.
                SampleGroup sampleGroup = _reactionSources.Where(sg => sg is SampleGroup).
                    Select(sg => sg as SampleGroup).First();

                _reactionCreateCommand = new ReactionCreateStickyFromSampleGroupCommand(_applicationController, sampleGroup, _targetPosition, false);
                _reactionCreateCommand.Execute();
                // The cast recovers the concrete command type to read its CreatedReaction.
                _createdReaction = ((_reactionCreateCommand as ReactionCreateStickyFromSampleGroupCommand).CreatedReaction);
                _createdReaction.IsManualOrientation = _isManualOrientation;
            }
            else
            {
                // Check for standards.
                if (ListCompareTools.Contains(_reactionSources, typeof(StandardContent)))
                {
                    // Standard contents selected directly are combined with the contents of every
                    // selected standard definition.
                    List<StandardContent> standardContents = _reactionSources.Where(s => s is StandardContent).
                        Select(s => s as StandardContent).ToList();
                    foreach (ModelBase refModel in _reactionSources)
                    {
                        if (refModel is StandardDefinition)
                        {
                            standardContents.AddRange((refModel as StandardDefinition).ContentList.
                                Select(sc => sc as StandardContent));
                        }
                    }

                    _standardGroupCreateCmd = new StandardGroupCreateFromStandardContentsCmd(_applicationController, standardContents);
                    _standardGroupCreateCmd.ShouldNotify = false;
                    // The standard group must exist before the reaction, which is then created
                    // from it the same way as from a sample group.
                    _standardGroupCreateCmd.Execute();
                    StandardGroup newStandardGroup = _standardGroupCreateCmd.CreatedStandardGroup;

                    _reactionCreateCommand = new ReactionCreateStickyFromSampleGroupCommand(_applicationController, newStandardGroup, _targetPosition, false);
                    _reactionCreateCommand.Execute();
                    _createdReaction = ((_reactionCreateCommand as ReactionCreateStickyFromSampleGroupCommand).CreatedReaction);
                    _createdReaction.IsManualOrientation = _isManualOrientation;
                }
                else if (ListCompareTools.Contains(_reactionSources, typeof(Sample)) ||
                    ListCompareTools.Contains(_reactionSources, typeof(Position)))
                {
                    // Samples and positions are passed together, followed by the contents of any
                    // selected sample groups.
                    List<ModelBase> samples = _reactionSources.Where(s => s is Sample || s is Position).ToList();

                    // Also get the samples within a sample group if any was selected.
                    foreach (ModelBase refSource in _reactionSources)
                    {
                        if (refSource is SampleGroup)
                        {
                            samples.AddRange((refSource as SampleGroup).ContentList);
                        }
                    }

                    _reactionCreateCommand = new ReactionCreateStickyFromSamplesCommand(_applicationController, samples.AsReadOnly(), _targetPosition, false);
                    _reactionCreateCommand.Execute();
                    _createdReaction = ((_reactionCreateCommand as ReactionCreateStickyFromSamplesCommand).CreatedReaction);
                    _createdReaction.IsManualOrientation = _isManualOrientation;
                }
                else
                {
                    // If any other non-sample type was selected as reaction source, process them here.
                    List<Position> positions = new List<Position>();
                    // No sample-like source was found, so the reaction is created for the target
                    // position alone.
                    positions.Add(_targetPosition);
                    _reactionCreateCommand = new ReactionCreateStickyCommand(_applicationController, positions, false);
                    _reactionCreateCommand.Execute();
                    _createdReaction = ((_reactionCreateCommand as ReactionCreateStickyCommand).CreatedReaction);
                    _createdReaction.IsManualOrientation = _isManualOrientation;
                }
            }

            // Add all non-sample sources to the reaction if any was selected.
            List<ModelBase> nonSampleSources = new List<ModelBase>();
            foreach (ModelBase refSource in _reactionSources)
            {
                // Standard contents, standard definitions and all other types count as non-sample
                // here, so in the standards branch they are also passed to the add-sources
                // command.
                if (!(refSource is Sample) && !(refSource is SampleGroup) && !(refSource is Position))
                {
                    nonSampleSources.Add(refSource);
                }
            }

            // Add all non-sample sources that have been selected as reaction source.
            if (nonSampleSources.Count > 0)
            {
                _reactionAddNonSampleSourcesCommand =
                    new ReactionAddSourcesToStickyReactionFromGUICommand(_createdReaction, nonSampleSources, _applicationController);
                _reactionAddNonSampleSourcesCommand.ShouldNotify = false;
                _reactionAddNonSampleSourcesCommand.Execute();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.ReactionAdded, _createdReaction.GetList(), null, this, false);
            }

            // The selection command is run directly and not stored; RedoExecute builds and runs a
            // new one.
            var selCmd = new SelectAndDeselectItemCommand(_applicationController, _createdReaction, false, this);
            selCmd.ShouldNotify = this.ShouldNotify;
            selCmd.Execute();
        }

        public override void UndoExecute()
        {
            // Reverse order of Execute: the added sources, then the reaction, then the standard
            // group it was built from.
            if (_reactionAddNonSampleSourcesCommand != null)
            {
                _reactionAddNonSampleSourcesCommand.UndoExecute();
            }

            _reactionCreateCommand.UndoExecute();

            if (_standardGroupCreateCmd != null)
            {
                _standardGroupCreateCmd.UndoExecute();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.ReactionRemoved, null, _createdReaction.GetList(), this, false);
            }
        }

        public override void RedoExecute()
        {
            // Forward order again, so the standard group exists before the reaction that uses it.
            if (_standardGroupCreateCmd != null)
            {
                _standardGroupCreateCmd.RedoExecute();
            }

            _reactionCreateCommand.RedoExecute();
            
            if (_reactionAddNonSampleSourcesCommand != null)
            {
                _reactionAddNonSampleSourcesCommand.RedoExecute();
            }

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged,
                    DataChangedHint.ReactionAdded, _createdReaction.GetList(), null, this, false);
            }

            var selCmd = new SelectAndDeselectItemCommand(_applicationController, _createdReaction, false, this);
            selCmd.ShouldNotify = this.ShouldNotify;
            selCmd.Execute();
        }

        #endregion
    }
}
