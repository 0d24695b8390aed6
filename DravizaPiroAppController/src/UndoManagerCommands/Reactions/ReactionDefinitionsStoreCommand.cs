/*
 * Takes a snapshot, for every reaction definition in the current project's reaction area, of the
 * positions it holds and of the content, sample content and functional area in each position's
 * well, and rebuilds those links from the snapshot on undo. Execute and RedoExecute each capture a
 * fresh snapshot from the live area. UndoExecute restores from the latest snapshot and then
 * re-validates every reaction definition. Execute must run first, because it sets the reaction
 * area that undo, redo and RearrangePositions use.
 */
namespace Draviza.Piro.AppController.UndoManagerCommands.Reactions
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using Draviza.Common.Texts;
    using Draviza.Common.UndoManager;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.Domain;
    using Draviza.Piro.Domain.Exceptions;

    /// <summary>
    /// Undoable command whose undo state is the captured snapshot; Execute itself only records
    /// state and changes nothing in the area.
    /// </summary>
    public class ReactionDefinitionsStoreCommand : CUndoableCommand
    {
        /// <summary>
        /// Holds a reference to the IApplicationController object
        /// </summary>
        private readonly IApplicationController _applicationController;
        /// <summary>
        /// Snapshot keyed by reaction definition, replaced on every Execute and RedoExecute so that
        /// undo restores the most recent capture.
        /// </summary>
        private Dictionary<ReactionDefinition, ReactionInfo> _reactionInformation;

        /// <summary>
        /// Set by Execute and reused by undo, redo and RearrangePositions; it stays null until
        /// Execute has succeeded.
        /// </summary>
        private ReactionArea _reactionArea;

        /// <summary>
        /// Initializes a new instance of the ReactionDefinitionsStoreCommand class.
        /// </summary>
        /// <param name="applicationController"></param>
        public ReactionDefinitionsStoreCommand(IApplicationController applicationController)
        {
            _applicationController = applicationController;

            // Warnings from RearrangePositions are shown unless a caller turns this off.
            this.ShowErrorMessages = true;
        }

        public bool ShowErrorMessages { get; set; }

        /// <summary>
        /// Used to look up the warning text in RearrangePositions; the English text there is passed
        /// along with the key.
        /// </summary>
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");

        public override void Execute()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // If the project has no reaction area, the exception is thrown before any state is
            // changed, so a previous snapshot stays intact.
            var reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            if (reactionArea == null)
                throw new FunctionalAreaNotFoundException();

            _reactionArea = reactionArea;
            // A new dictionary is needed on each capture because Dictionary.Add throws on a key
            // that is already present.
            _reactionInformation = new Dictionary<ReactionDefinition, ReactionInfo>();
            StoreReactionPositionContentRelation(reactionArea);
            stopWatch.Stop();
        }

        public override void UndoExecute()
        {
            // Links are restored first so that the validators below check the restored positions
            // and contents.
            RestoreReactionPositionContentRelation(_reactionArea);

            if (_reactionArea.PositionGroups.Count > 0)
            {
                // The foreach cast requires every position group to be a ReactionDefinition; any
                // other group type throws InvalidCastException.
                foreach (ReactionDefinition reactionDefinition in _reactionArea.PositionGroups)
                {
                    var validator = _applicationController.GetCurrentProject().GetValidationEngine().GetValidator<ReactionDefinition>();
                    validator.Validate(reactionDefinition);
                }
            }
        }

        public override void RedoExecute()
        {
            _reactionInformation = new Dictionary<ReactionDefinition, ReactionInfo>();
            StoreReactionPositionContentRelation(_reactionArea);
        }

        /// <summary>
        /// Captured values are kept apart from the content object because restore writes each one
        /// back onto it.
        /// </summary>
        private class ContentInfo
        {
            public Content Content { get; set; }
            public Content SampleContent { get; set; }
            public FunctionalArea FunctionalArea { get; set; }
        }

        private class PositionInfo
        {
            public Position Position { get; set; }
            public ContentInfo ContentInfo { get; set; }
        }
        private class ReactionInfo
        {
            public ReactionDefinition Reaction { get; set; }
            public List<PositionInfo> PositionInfo { get; set; }
            public ReactionInfo()
            {
                PositionInfo = new List<PositionInfo>();
            }
        }
        public ReactionArea ReactionArea
        {
            get { return _reactionArea; }
        }
        /// <summary>
        /// When the area reports that it could not arrange the positions and ShowErrorMessages is
        /// set, a warning dialog is shown.
        /// </summary>
        public void RearrangePositions(Position targetPosition = null)
        {
            if (!_reactionArea.RearrangePositions(targetPosition))
            {
                if(this.ShowErrorMessages)
                {
                    string message = _moduleTexts.GetText("ReactionLessPositionsThanSamples", "You have reactions with less positions than samples within your project. These reactions are flagged with an error symbol in the navigation tree. You cannot run this project without fixing this issue.");

                    _applicationController.ShowWarningMessageDialog(message, false);
                }
            }
        }

        private void StoreReactionPositionContentRelation(ReactionArea reactionArea)
        {
            foreach (PositionGroup positionGroup in reactionArea.PositionGroups)
            {
                // A group that is not a ReactionDefinition becomes null here, and Dictionary.Add
                // rejects null keys.
                var reactionDefinition = positionGroup as ReactionDefinition;

                var reactionInfo = new ReactionInfo();
                _reactionInformation.Add(reactionDefinition, reactionInfo);

                foreach (Position position in reactionDefinition.Positions)
                {
                    var contentInfo = new ContentInfo();
                    // Each allocation must be a Well whose content is a ReactionContent; otherwise
                    // a cast yields null and the next member access throws NullReferenceException.
                    contentInfo.Content = (position.Allocation as Well).Content;
                    contentInfo.SampleContent = (contentInfo.Content as ReactionContent).SampleContent;

                    contentInfo.FunctionalArea = (position.Allocation as Well).Content.FunctionalArea;

                    var positionInfo = new PositionInfo();
                    positionInfo.Position = position;
                    positionInfo.ContentInfo = contentInfo;

                    reactionInfo.PositionInfo.Add(positionInfo);
                }
            }
        }

        private void RestoreReactionPositionContentRelation(ReactionArea reactionArea)
        {
            // Clear all allocations from positions in the reactions
            foreach (ReactionDefinition reaction in _reactionInformation.Keys)
            {
                // Positions are taken off every reaction first so they can be added back below in
                // their stored order.
                reaction.ClearPositions();
            }

            // In auto-arrange mode the area's own positions are dropped as well, so every stored
            // position is missing and is re-added by the loop below.
            if (reactionArea.IsAutoArrange)
            {
                // Clear an remove positions within ReactionArea
                reactionArea.ClearAllPositions();
            }

            // Every change below falls between BeginUpdateArea and EndUpdateArea.
            reactionArea.BeginUpdateArea();

            foreach (ReactionDefinition reaction in _reactionInformation.Keys)
            {
                var storedReactionInfo = _reactionInformation[reaction];
                
                var storedPositions = storedReactionInfo.PositionInfo.Select(p => p.Position).ToList();
                foreach (Position position in storedPositions)
                {
                    // A stored position missing from the area is added back, and whatever content
                    // its well holds now is unlinked from the area, the well and its functional
                    // area, so that the stored content can take its place.
                    if (!reactionArea.Positions.Contains(position))
                    {
                        reactionArea.AddPosition(position);

                        var well = position.Allocation as Well;
                        var content = well.Content;

                        // Cleanup objects...
                        reactionArea.RemoveContent(content);
                        
                        content.Well = null;
                        content.FunctionalArea = null;
                        well.Content = null;
                    }
                }

                // Each stored position is re-attached to its reaction, and its captured content is
                // put back into its well.
                foreach (PositionInfo positionInfo in storedReactionInfo.PositionInfo)
                {
                    var storedContentInfo = positionInfo.ContentInfo;

                    // Re-allocate position
                    reaction.AddPosition(positionInfo.Position, -1);

                    // Remove old content-allocation (well-position)
                    if (reactionArea.ContentList.Contains((positionInfo.Position.Allocation as Well).Content))
                    {
                        reactionArea.RemoveContent((positionInfo.Position.Allocation as Well).Content);
                    }

                    // Re-allocate content
                    if (!reactionArea.ContentList.Contains(storedContentInfo.Content))
                    {
                        reactionArea.AddContent(storedContentInfo.Content);
                    }
                    
                    (positionInfo.Position.Allocation as Well).Content = storedContentInfo.Content;
                    (positionInfo.Position.Allocation as Well).Content.FunctionalArea = storedContentInfo.FunctionalArea;
                    ((positionInfo.Position.Allocation as Well).Content as ReactionContent).SampleContent = storedContentInfo.SampleContent;

                    // Re-connect new content-connection (content-well)
                    storedContentInfo.Content.Well = (Well)positionInfo.Position.Allocation;
                }
            }

            // Closes the update that was opened before the restore loop.
            reactionArea.EndUpdateArea();
        }
    }
}
