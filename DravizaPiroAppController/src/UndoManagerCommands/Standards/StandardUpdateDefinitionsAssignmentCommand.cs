/*
 * Moves a standard content's well position into one standard definition, out of another, or both,
 * as a single undoable step. Before the move, the current arrangement of reaction definitions is
 * stored so RearrangeReactions can adjust it afterwards and put it back on undo; reactions tied to
 * each touched definition are then validated. Removing also takes the content out of each of its
 * standard groups, deletes groups left without positions and, when RemoveStandardIfEmpty is set,
 * removes a definition that ends up empty. The nested commands built in Execute are kept and
 * replayed by UndoExecute and RedoExecute, and the selection is adjusted after each step.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.Exceptions;
using System;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    public class StandardUpdateDefinitionsAssignmentCommand : CUndoableCommand
    {
        private StandardContent _standardContent;
        private PositionGroup _definitionToAdd;
        private PositionGroup _definitionToRemove;
        /// <summary>
        /// Holds only groups whose exact type is StandardDefinition; subclasses are left out
        /// because the test compares types, not assignability.
        /// </summary>
        private List<PositionGroup> _definitionsThisStandardIsIn;
        private IApplicationController _appController;
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "ApplicationController");
        /// <summary>
        /// True by default, so the empty-definition check in Execute is skipped unless a caller
        /// sets the property to false before running the command.
        /// </summary>
        private bool _allowEmptyStandardDefinition = true;

        /// <summary>
        /// When group will become empty remove also standardcontent.
        /// </summary>
        private CUndoableCommandCollection _removeStandardContentFromGroupUColl = new CUndoableCommandCollection();
        private readonly ReactionArea _reactionArea;
        /// <summary>
        /// Snapshot taken in Execute before the move; its UndoExecute restores the reaction layout
        /// that existed before this command.
        /// </summary>
        private ReactionDefinitionsStoreCommand _previousReactionDefinitionsCommand;
        /// <summary>
        /// Snapshot taken at the start of UndoExecute; RedoExecute calls its UndoExecute to return
        /// to the layout that existed just before the undo.
        /// </summary>
        private ReactionDefinitionsStoreCommand _currentReactionDefinitionsCommand;
        private StandardRemoveCommand _standardRemoveUndoableCommand;
        private bool _removeStandardIfEmpty;
        /// <summary>
        /// Stays -1 until a removal records where the position sat, so undo can reinsert it at that
        /// index.
        /// </summary>
        private int _indexInDefinitionToRemove = -1;
        private SelectedElementsHelper _selectionHelper;

        public StandardUpdateDefinitionsAssignmentCommand(StandardContent standardContent, PositionGroup definitionToAdd, PositionGroup definitionToRemove, IApplicationController appController)
        {
            _standardContent = standardContent;
            _definitionToAdd = definitionToAdd;
            _definitionToRemove = definitionToRemove;
            // Listed at construction from the position's groups, before any change this command
            // makes.
            _definitionsThisStandardIsIn = new List<PositionGroup>(standardContent.Well.Position.PositionGroups
                .Where(g => g.GetType() == typeof(StandardDefinition)).ToList());
            _appController = appController;
            _reactionArea = appController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            _selectionHelper = new SelectedElementsHelper(_appController);
        }

        public override void Execute()
        {
            // Stored first so UndoExecute can restore the selection after undoing a removal.
            _selectionHelper.StoreSelectedElements();

            if (!AllowEmptyStandardDefinition)
            {
                // Blocks removing the last position of a definition that has incoming fluid
                // transports; the exception is thrown before any model change, so nothing needs to
                // be undone.
                bool hasSampleSource = _appController.GetCurrentProject().FindFluidTransportsForPositionGroup(_definitionToRemove, FluidTransportDirection.Incoming).Count() > 0;
                if (hasSampleSource && _definitionToRemove.Positions.Count == 1)
                {
                    throw new PositionGroupMustNotBeEmptyException();
                }
            }
            if (_reactionArea != null)
            {
                // The snapshot must precede AddPosition and RemovePosition so it captures the
                // layout before the move.
                _previousReactionDefinitionsCommand = new ReactionDefinitionsStoreCommand(_appController);
                _previousReactionDefinitionsCommand.Execute();
            }
            if ((_definitionToAdd != null))
            {
                _definitionsThisStandardIsIn.Add(_definitionToAdd);
                // Passes -1 as the index, unlike the undo of a removal, which passes the recorded
                // index.
                _definitionToAdd.AddPosition(_standardContent.Well.Position, -1);

                RearrangeReactions("execute");
                ValidateReactions(_definitionToAdd);
            }
            if ((_definitionToRemove != null))
            {
                _definitionsThisStandardIsIn.Remove(_definitionToRemove);
                // Wenn die StandardGroup nur von den gelöschten Standards bestehen, soll die Group auch gelöscht werden.
                // Auch alle standardContent sollen mit der Löschung der Bereiche geöscht.

                ReadOnlyCollection<StandardGroup> standardGroups = _standardContent.StandardGroups;
                // Each group change is added to one collection in the order performed, so undo and
                // redo replay them as a unit; a group left with no positions is removed too, for
                // example a group whose only content was this one.
                foreach (StandardGroup defGroup in standardGroups)
                {
                    StandardGroupRemoveStandardContentUCmd command = new StandardGroupRemoveStandardContentUCmd(_appController, defGroup, new List<StandardContent>() { _standardContent });
                    command.ShouldNotify = false;
                    command.Execute();
                    _removeStandardContentFromGroupUColl.AddCommand(command);
                    if (defGroup.Positions.Count < 1)
                    {
                        StandardGroupRemoveUCmd groupremoveCommand = new StandardGroupRemoveUCmd(_appController, defGroup);
                        groupremoveCommand.ShouldNotify = false;
                        groupremoveCommand.Execute();
                        _removeStandardContentFromGroupUColl.AddCommand(groupremoveCommand);
                    }
                }
                // Index read before RemovePosition, since after removal the position is no longer
                // found in the definition.
                _indexInDefinitionToRemove = _definitionToRemove.Positions.IndexOf(_standardContent.Well.Position);
                _definitionToRemove.RemovePosition(_standardContent.Well.Position);
                RearrangeReactions("execute");
                // Checked after the position is gone: a definition that had one position now has
                // zero and is removed whole through StandardRemoveCommand, which also detaches it
                // from reactions.
                if (RemoveStandardIfEmpty && _definitionToRemove.Positions.Count < 1)
                {
                    _standardRemoveUndoableCommand = new StandardRemoveCommand(_definitionToRemove as StandardDefinition, _appController);
                    _standardRemoveUndoableCommand.Execute();
                }
                ValidateReactions(_definitionToRemove);
            }

            if (ShouldNotify)
            {
                _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _standardContent, this);
            }

            // Adding selects the content; a pure removal instead moves the selection from the
            // content to its well position.
            if (_definitionToAdd != null)
            {
                new SelectAndDeselectItemCommand(_appController, _standardContent, false, this) { ShouldNotify = ShouldNotify }.Execute();
            }
            else if (_definitionToRemove != null)
            {
                _appController.RemoveSelectedItem(_standardContent);
                _appController.AddSelectedItem(_standardContent.Well.Position);

                if (ShouldNotify)
                {
                    _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.StandardsRemovedFromDefinition, null, ListHelper.GetList(_standardContent), this);
                }
            }
        }

        public override void RedoExecute()
        {
            if ((_definitionToAdd != null))
            {
                _definitionsThisStandardIsIn.Add(_definitionToAdd);
                _definitionToAdd.AddPosition(_standardContent.Well.Position, -1);

                RearrangeReactions("redo");
                ValidateReactions(_definitionToAdd);
                if (ShouldNotify)
                {
                    _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _standardContent, this);
                }
            }
            if ((_definitionToRemove != null))
            {
                // Group removals are redone before the position leaves the definition, in the same
                // order as Execute.
                if (_removeStandardContentFromGroupUColl.Commands.Count > 0)
                {
                    _removeStandardContentFromGroupUColl.RedoExecute();
                }
                _definitionsThisStandardIsIn.Remove(_definitionToRemove);
                _definitionToRemove.RemovePosition(_standardContent.Well.Position);
                RearrangeReactions("redo");

                // Redo reuses the definition removal from Execute; the empty check is not
                // evaluated again.
                if (_standardRemoveUndoableCommand != null)
                    _standardRemoveUndoableCommand.RedoExecute();

                ValidateReactions(_definitionToRemove);
                if (ShouldNotify)
                {
                    _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _standardContent, this);
                }
            }
            if (_definitionToAdd != null)
            {
                new SelectAndDeselectItemCommand(_appController, _standardContent, false, this) { ShouldNotify = ShouldNotify }.Execute();
            }
            else if (_definitionToRemove != null)
            {
                _appController.RemoveSelectedItem(_standardContent);
                _appController.AddSelectedItem(_standardContent.Well.Position);

                if (ShouldNotify)
                {
                    _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.StandardsRemovedFromDefinition, null, ListHelper.GetList(_standardContent), this);
                }
            }
        }

        public override void UndoExecute()
        {
            // Taken before anything is reverted, so a later redo can restore the layout that
            // existed at this point.
            if (_reactionArea != null)
            {
                _currentReactionDefinitionsCommand = new ReactionDefinitionsStoreCommand(_appController);
                _currentReactionDefinitionsCommand.Execute();
            }
            if ((_definitionToAdd != null))
            {
                _definitionsThisStandardIsIn.Remove(_definitionToAdd);
                _definitionToAdd.RemovePosition(_standardContent.Well.Position);
                RearrangeReactions("undo");
                ValidateReactions(_definitionToAdd);

                if (ShouldNotify)
                {
                    _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _standardContent, this);
                }
            }
            if ((_definitionToRemove != null))
            {
                // The definition itself must be back in the area before the position is reinserted
                // into it.
                if (_standardRemoveUndoableCommand != null)
                    _standardRemoveUndoableCommand.UndoExecute();

                _definitionsThisStandardIsIn.Add(_definitionToRemove);
                _definitionToRemove.AddPosition(_standardContent.Well.Position, _indexInDefinitionToRemove);
                RearrangeReactions("undo");

                if (_removeStandardContentFromGroupUColl.Commands.Count > 0)
                {
                    // Group contents are restored only after the position is back in the
                    // definition, the reverse of Execute.
                    _removeStandardContentFromGroupUColl.UndoExecute();
                }

                ValidateReactions(_definitionToRemove);

                // Only an undo that involved a removal restores the stored selection; undoing a
                // pure addition leaves the selection as it is.
                _selectionHelper.RestoreSelectedElements();
                if (ShouldNotify)
                {
                    _appController.NotifyDataChanged(DataChangedEvents.DataChanged, _standardContent, this);
                    _appController.NotifyDataChanged(DataChangedEvents.SelectionChanged, _standardContent, this);
                }
            }
        }

        private void ValidateReactions(PositionGroup definition)
        {
            // Validation errors are shown in an error dialog instead of being passed to the
            // caller, so the command completes even when a reaction fails validation.
            try
            {
                if (_reactionArea == null)
                {
                    return;
                }
                IEnumerable<ReactionDefinition> _allReactions = _reactionArea.FindReactionDefinitionsForStandardDefinition(definition);
                if (_allReactions.Count() > 0)
                {
                    IValidator validator = _appController.GetCurrentProject().GetValidationEngine().GetValidator<ReactionDefinition>();
                    foreach (ReactionDefinition reaction in _allReactions)
                    {
                        validator.Validate(reaction);
                    }
                }
            }
            catch (Exception ex)
            {
                _appController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        /// <summary>
        /// The string picks the snapshot step: "execute" rearranges positions in the pre-change
        /// snapshot, "undo" restores that snapshot, "redo" restores the snapshot taken at undo; any
        /// other string, or a missing snapshot, does nothing.
        /// </summary>
        private void RearrangeReactions(string undoRedoExecute)
        {
            if (_reactionArea != null)
            {
                try
                {
                    if (undoRedoExecute == "execute" && _previousReactionDefinitionsCommand != null)
                    {
                        _previousReactionDefinitionsCommand.RearrangePositions();
                    }
                    else if (undoRedoExecute == "undo" && _previousReactionDefinitionsCommand != null)
                    {
                        _previousReactionDefinitionsCommand.UndoExecute();
                    }
                    else if (undoRedoExecute == "redo" && _currentReactionDefinitionsCommand != null)
                    {
                        _currentReactionDefinitionsCommand.UndoExecute();
                    }
                }
                catch (FunctionalAreaFullException exc)
                {
                    // The exception message serves as the text key, with an English fallback;
                    // $REACTION_NAME is replaced by the quoted AdditionalInfo, so a reaction named
                    // R1 appears as "R1". Showing the warning replaces propagation, so the command
                    // goes on.
                    string msg = _moduleTexts.GetText(exc.Message, "There are no free positions within the fixed reaction. You have to enlarge the fixed reaction to resolve the conflict.");
                    msg = msg.Replace("$REACTION_NAME", "\"" + exc.AdditionalInfo + "\"");
                    _appController.ShowWarningMessageDialog(msg, false);
                }
            }
        }

        #region Properties

        public bool AllowEmptyStandardDefinition
        {
            get { return _allowEmptyStandardDefinition; }
            set { _allowEmptyStandardDefinition = value; }
        }

        /// <summary>
        /// False by default; when set before Execute, a definition left with no positions is
        /// removed entirely.
        /// </summary>
        public bool RemoveStandardIfEmpty
        {
            get
            {
                return _removeStandardIfEmpty;
            }
            set
            {
                _removeStandardIfEmpty = value;
            }
        }

        #endregion


    }
}
