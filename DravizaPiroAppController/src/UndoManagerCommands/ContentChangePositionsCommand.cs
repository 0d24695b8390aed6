/*
 * Moves a set of contents to new plate positions as an undoable step. Before anything moves, the
 * constructor records every source position with its content and functional area, a clone of each
 * content, and each target position's current content and area. Execute pairs the i-th content
 * with the i-th target, extends the source content area onto targets in other areas, and clears
 * vacated wells. UndoExecute uses those records and the area commands it kept to put areas, wells
 * and content state back. Duplicate source or target positions make the constructor's
 * Dictionary.Add throw.
 */
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.Extensions;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands
{
    public class ContentChangePositionsCommand : CUndoableCommand
    {
        private List<Position> _sourcePositions;
        private List<Content> _sourceContents;
        private List<Position> _targetPositions;
        private IApplicationController _applicationController;

        private Dictionary<Position, Content> _sourcePositionToContentMap;
        private Dictionary<Position, Content> _targetPositionToContentMap;
        private Dictionary<Position, FunctionalArea> _sourcePositionToAreaMap;
        private Dictionary<Position, FunctionalArea> _targetPositionToAreaMap;

        /// <summary>
        /// Clones taken at construction so undo can restore each content's state, not only its
        /// placement.
        /// </summary>
        private Dictionary<Content, Content> _contentToClonedContentMap;

        /// <summary>
        /// Area extensions made during Execute, kept so UndoExecute can reverse them.
        /// </summary>
        private List<FunctionalAreaAddPositionsCommand> _functionalAreaAddCommands = new List<FunctionalAreaAddPositionsCommand>();

        public ContentChangePositionsCommand(IEnumerable<Content> sourceContents, IEnumerable<Position> targetPositions, IApplicationController appController)
        {
            _sourcePositions = new List<Position>();
            _targetPositions = targetPositions.ToList();
            _sourceContents = sourceContents.ToList();
            _applicationController = appController;

            _sourcePositionToContentMap = new Dictionary<Position, Content>();
            _sourcePositionToAreaMap = new Dictionary<Position, FunctionalArea>();
            _targetPositionToContentMap = new Dictionary<Position, Content>();
            _targetPositionToAreaMap = new Dictionary<Position, FunctionalArea>();
            _contentToClonedContentMap = new Dictionary<Content, Content>();
            foreach (var cont in _sourceContents)
            {
                this._sourcePositions.Add(cont.Well.Position);
                this._sourcePositionToContentMap.Add(cont.Well.Position, cont);
                this._sourcePositionToAreaMap.Add(cont.Well.Position, cont.FunctionalArea);
                this._contentToClonedContentMap.Add(cont, cont.Clone() as Content);
            }
            foreach (var pos in _targetPositions)
            {
                // Each target allocation is assumed to be a Well. Its current content, possibly
                // null, is recorded to be put back on undo.
                this._targetPositionToContentMap.Add(pos, (pos.Allocation as Well).Content);
                this._targetPositionToAreaMap.Add(pos, pos.FunctionalArea);
            }
        }

        public override void Execute()
        {
            // Checked here, not in the constructor, so a mismatch is reported only when the move
            // runs.
            if (this._sourcePositions.Count != this._targetPositions.Count)
                throw new System.ArgumentException("Source position count not equal target position count.");

            int i = 0;
            // Example: contents at A1 and A2 move to A2 and A3. Step 0 puts A1's content into A2
            // and clears A1, which is not a target. Step 1 moves A2's former content, whose Well
            // still points at A2, into A3, and leaves A2 as is because it is a target and now
            // holds the first content.
            foreach (var targetPos in this._targetPositions)
            {
                //STORE POSITION
                Content content = this._sourceContents[i];
                Position sourcePos = content.Well.Position;

                //CONTENTAREA
                ContentArea sourceContentArea = sourcePos.FunctionalArea as ContentArea;
                FunctionalAreaAddPositionsCommand addCommand = null;
                // A target in another area is first added to the source content area. The
                // displaced target content is then taken out of that area.
                if (targetPos.FunctionalArea != sourceContentArea)
                {
                    addCommand = new FunctionalAreaAddPositionsCommand(sourceContentArea, targetPos.GetList().AsReadOnly(), this._applicationController, false, false);
                    addCommand.Execute();
                    this._functionalAreaAddCommands.Add(addCommand);
                }
                Content targetContent = (targetPos.Allocation as Well).Content;
                if (addCommand != null)
                    sourceContentArea.RemoveContent(targetContent);

                // In overlapping moves an earlier step can have removed this content from the area
                // as displaced target content. It is added back here when its own position is also
                // a target.
                if (this._targetPositions.Contains(sourcePos) == true && !sourceContentArea.ContentList.Contains(content))
                    sourceContentArea.AddContent(content);

                (targetPos.Allocation as Well).Content = content;
                content.Well = targetPos.Allocation as Well;

                // Only positions that are not reused as targets are emptied and dropped from the
                // area.
                if (!this._targetPositions.Contains(sourcePos))
                    (sourcePos.Allocation as Well).Content = null;

                if (!this._targetPositions.Contains(sourcePos))
                    sourceContentArea.RemovePosition(sourcePos);

                i++;
            }

            // Uses the positions captured at construction, whereas the loop above used each
            // content's current well position.
            foreach (var sourcePos in this._sourcePositions)
            {
                if (!this._targetPositions.Contains(sourcePos))
                    (sourcePos.Allocation as Well).Content = null;
            }

            // Targets are passed as the changed positions and sources as the previous ones;
            // UndoExecute passes them the other way round.
            if (ShouldNotify)
                this._applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ContentMoved, this._targetPositions, this._sourcePositions, this);
        }

        public override void UndoExecute()
        {
            #region Around the same here as for the Execute command, but reverse
            // First puts each original position back in its original area, and removes whatever
            // content the move left in its well.
            foreach (var sourcePos in this._sourcePositionToAreaMap.Keys)
            {
                ContentArea sourceContentArea = this._sourcePositionToAreaMap[sourcePos] as ContentArea;

                if (!sourceContentArea.Positions.Contains(sourcePos))
                    sourceContentArea.AddPosition(sourcePos);

                Content content = (sourcePos.Allocation as Well).Content;
                sourceContentArea.RemoveContent(content);
            }

            // Area extensions are undone only after the original positions are back in their
            // areas.
            foreach (FunctionalAreaAddPositionsCommand cmd in _functionalAreaAddCommands)
                cmd.UndoExecute();

            foreach (var sourcePos in this._sourcePositions)
            {
                (sourcePos.Allocation as Well).Content = this._sourcePositionToContentMap[sourcePos];
                // A content without an area gets the area of its original position.
                if ((sourcePos.Allocation as Well).Content.FunctionalArea == null)
                    (sourcePos.Allocation as Well).Content.FunctionalArea = sourcePos.FunctionalArea;
                this._sourcePositionToContentMap[sourcePos].Well = sourcePos.Allocation as Well;

                // The clone's state overwrites the live content: StandardContent uses CopyLocal,
                // other types CopyTo.
                Content clonedContent = this._contentToClonedContentMap[(sourcePos.Allocation as Well).Content];
                if (clonedContent is StandardContent)
                    (clonedContent as StandardContent).CopyLocal((sourcePos.Allocation as Well).Content);
                else
                    clonedContent.CopyTo((sourcePos.Allocation as Well).Content);
                (this._sourcePositionToAreaMap[sourcePos] as ContentArea).AddContent(this._sourcePositionToContentMap[sourcePos]);
            }

            // Target wells get back their original contents. The content's Well link is reset only
            // when the target had an area at construction.
            foreach (var targetPos in this._targetPositions)
            {
                (targetPos.Allocation as Well).Content = this._targetPositionToContentMap[targetPos];
                if (this._targetPositionToAreaMap[targetPos] != null)
                {
                    this._targetPositionToContentMap[targetPos].Well = targetPos.Allocation as Well;
                }
            }
            #endregion

            if (ShouldNotify)
                this._applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.ContentMoved, this._sourcePositions, this._targetPositions, this);
        }
    }
}
