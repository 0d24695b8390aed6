/*
 * Removes the given standards from one standard definition, or from every definition in the
 * standard area when no definition is given. For each standard found in a definition, it builds a
 * small command collection and records it. The collection unassigns the standard, removes the
 * definition if that leaves it empty, and can also take the standard out of its functional area.
 * Reaction definitions are snapshotted before any change and rearranged afterwards. Highlights and
 * selection are saved first and restored at the end. Undo and redo replay the recorded
 * collections, and the list's order is flipped in place each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using System.Collections.ObjectModel;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    /// <summary>
    /// Remove one or multiple standards from a definition.
    /// Optional: Remove the entire definition.
    /// </summary>
    public class StandardDefinitionRemoveStandardsCommand : CUndoableCommand
    {
        /// <summary>
        /// Copied with ToList, so later changes to the caller's sequence do not affect this
        /// command.
        /// </summary>
        private List<StandardContent> _standardsToRemove;
        private PositionGroup _standardDefinition;
        private IApplicationController _applicationController;
        /// <summary>
        /// One collection per standard and definition pair that succeeded, kept in execution order
        /// after Execute. Undo and redo reverse this list in place.
        /// </summary>
        private List<CUndoableCommand> _standardDefinitionUpdateDefinitionsCommand = new List<CUndoableCommand>();
        /// <summary>
        /// Created only when the project has a reaction area. Null means there are no reaction
        /// steps to undo or redo.
        /// </summary>
        private ReactionDefinitionsStoreCommand _reactionsStoreCommand;
        /// <summary>
        /// Looked up once at construction. It only decides whether the reaction snapshot is taken.
        /// </summary>
        private ReactionArea _reactionArea;
        /// <summary>
        /// Copy of the highlighted items taken in Execute, which undo adds back.
        /// </summary>
        private List<ModelBase> _oldHighlightedItems;
        private bool _shouldRemoveFunctionalArea;
        private SelectedElementsHelper _selectionHelper;

        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "StandardDefinitionRemoveStandardsCommand");


        public StandardDefinitionRemoveStandardsCommand(IEnumerable<StandardContent> standardsToRemove, PositionGroup standardDefinition,
            IApplicationController applicationController, bool shouldRemoveFunctionalArea = false)
        {
            _standardsToRemove = standardsToRemove.ToList();
            _standardDefinition = standardDefinition;
            _applicationController = applicationController;
            // Null when the project has no ReactionArea.
            _reactionArea = _applicationController.GetCurrentProject().FindFunctionalArea<ReactionArea>();
            _shouldRemoveFunctionalArea = shouldRemoveFunctionalArea;
            _selectionHelper = new SelectedElementsHelper(_applicationController);
        }

        public override void Execute()
        {
            // Highlights are copied before they are cleared, so undo can put them back.
            _oldHighlightedItems = _applicationController.HighlightedItems.ToList();
            _applicationController.ClearHighlightedItems();
            _selectionHelper.StoreSelectedElements();

            if (_reactionArea != null)
            {
                // The reactions are stored before any standard is removed, so undoing this command
                // restores their earlier state.
                _reactionsStoreCommand = new ReactionDefinitionsStoreCommand(_applicationController);
                _reactionsStoreCommand.Execute();
            }
            // Cleared so that a repeated Execute does not keep collections from an earlier run.
            _standardDefinitionUpdateDefinitionsCommand.Clear();

            List<PositionGroup> selectedStandardDefinitions = new List<PositionGroup>();
            // A null definition means all definitions in the StandardArea are processed. If there
            // is no StandardArea, the list stays empty and nothing is removed. Each PositionGroup
            // there is cast to StandardDefinition.
            if (_standardDefinition == null)
            {
                Project project = _applicationController.GetCurrentProject();
                ReadOnlyCollection<PositionGroup> positionGroups = null;

                if (project.FindFunctionalArea<StandardArea>() != null)
                {
                    positionGroups = project.FindFunctionalArea<StandardArea>().PositionGroups;
                }

                if (positionGroups != null)
                {
                    foreach (StandardDefinition positionGroupItem in positionGroups)
                    {
                        selectedStandardDefinitions.Add(positionGroupItem);
                    }
                }
            }
            else
            {
                selectedStandardDefinitions.Add(_standardDefinition);
            }

            List<string> errorMessageList = new List<string>();

            foreach (StandardDefinition selectedStandardDefinition in selectedStandardDefinitions)
            {
                foreach (StandardContent standardContent in _standardsToRemove)
                {
                    // Standards that the definition does not contain are skipped. Example: 2
                    // definitions and 3 standards give 6 checks, and a collection is created only
                    // for each pair that matches.
                    if (selectedStandardDefinition.ContentList.Contains(standardContent))
                    {
                        try
                        {
                            // Groups every step for this pair into one unit, so undo and redo
                            // treat them together.
                            CUndoableCommandCollection settingCommandCollection = new CUndoableCommandCollection();
                            // remove from definition positions list
                            StandardUpdateDefinitionsAssignmentCommand standardUpdateDefinitionsCommand =
                                new StandardUpdateDefinitionsAssignmentCommand(standardContent, null,
                                    selectedStandardDefinition, _applicationController);

                            standardUpdateDefinitionsCommand.AllowEmptyStandardDefinition = false; // standard wird nur removed, wenn dies explizit selektiert wurde
                            // Child notifications are turned off, and this command sends one
                            // combined set at the end.
                            standardUpdateDefinitionsCommand.ShouldNotify = false;
                            settingCommandCollection.AddCommand(standardUpdateDefinitionsCommand);
                            // Only the unassign step runs through the collection. The later steps
                            // run directly and are then added, so the collection's later undo and
                            // redo cover all of them.
                            settingCommandCollection.Execute();
                            // if the updated definition is empty -> remove it
                            if (selectedStandardDefinition.Positions.Count < 1)
                            {
                                StandardRemoveCommand standardRemoveCommand = new StandardRemoveCommand(selectedStandardDefinition, _applicationController);
                                standardRemoveCommand.ShouldNotify = false;
                                standardRemoveCommand.Execute();
                                settingCommandCollection.AddCommand(standardRemoveCommand);
                            }

                            if (_shouldRemoveFunctionalArea)
                            {
                                // Also removes the standard from its functional area. Messages are
                                // suppressed so one failing standard does not interrupt the loop.
                                FunctionalAreaRemovePositionsCommand command = new FunctionalAreaRemovePositionsCommand(ListHelper.GetList(standardContent).AsReadOnly(), _applicationController);
                                command.SuppressMessages = true;
                                command.ShouldNotify = false;
                                command.Execute();
                                settingCommandCollection.AddCommand(command);
                            }
                            // Recorded only when no exception occurred. Otherwise the collection
                            // is dropped and undo does not replay it.
                            _standardDefinitionUpdateDefinitionsCommand.Add(settingCommandCollection);
                        }
                        catch (PositionGroupMustNotBeEmptyException)
                        {
                            errorMessageList.Add(_moduleTexts.GetText("UnableToDeleteStandard_LastStandardInDefinition", "Unable to delete '" + standardContent.DisplayName +
                                "' because it is the last standard of the definition and the standard definition is part of a reaction."));
                        }
                    }
                }
            }

            // Runs after all removals, so reactions are rearranged once, against the final set of
            // positions.
            if (_reactionsStoreCommand != null)
            {
                _reactionsStoreCommand.RearrangePositions(null);
            }

            // When the selection holds a StandardDefinition, _standardDefinition is selected
            // again. Otherwise the stored selection is restored, and each removed standard is
            // replaced by its positions.
            if (ListCompareTools.Contains(_applicationController.SelectedItems, typeof(StandardDefinition)))
            {
                var changeSelection = new SelectAndDeselectItemCommand(_applicationController, _standardDefinition, false, this);
                changeSelection.ShouldNotify = this.ShouldNotify;
                changeSelection.Execute();
            }
            else
            {
                _selectionHelper.RestoreSelectedElements();
                RewriteSelectedItems();
                if (ShouldNotify)
                {
                    _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.StandardsRemovedFromDefinition, null, _standardsToRemove, this);
                }
            }
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StandardsRemovedFromDefinition, null, _standardsToRemove, this);
                _applicationController.NotifyDataChanged(DataChangedEvents.HighlightedItemSelected, null, this);
            }
            if (errorMessageList.Count > 0)
            {
                // All collected failures appear in one dialog, separated by blank lines, after the
                // notifications.
                _applicationController.ShowErrorMessageDialog(string.Join("\n\n", errorMessageList), null);
            }
        }

        /// <summary>
        /// Replaces each removed standard in the selection with its underlying positions. The
        /// positions are worked out before the standards are removed from the selection.
        /// </summary>
        private void RewriteSelectedItems()
        {
            // if the standards are removed, the re-set them as selected
            ReadOnlyCollection<Position> selectedPositions = ModelBaseToPositionHelper.ModelBaseToPositions(_standardsToRemove);
            foreach (StandardContent standardContent in _standardsToRemove)
            {
                _applicationController.RemoveSelectedItem(standardContent);
            }

            if ((_standardsToRemove != null) && (_standardsToRemove.Count > 0))
            {
                foreach (Position position in selectedPositions)
                {
                    _applicationController.AddSelectedItem(position);
                }
            }
        }

        public override void UndoExecute()
        {
            // Reverses the list in place so the last collection is undone first. RedoExecute
            // reverses it again, so undo and redo must alternate for the order to stay correct.
            _standardDefinitionUpdateDefinitionsCommand.Reverse();
            foreach (CUndoableCommand standardDefinitionUpdateDefinitionsCommand in _standardDefinitionUpdateDefinitionsCommand)
            {
                standardDefinitionUpdateDefinitionsCommand.UndoExecute();
            }
            // The reaction snapshot is restored only after all standards are back in their
            // definitions.
            if (_reactionsStoreCommand != null)
            {
                _reactionsStoreCommand.UndoExecute();
            }

            // Restore old highlighted items
            foreach (var item in _oldHighlightedItems)
            {
                if (!_applicationController.HighlightedItems.Contains(item))
                {
                    _applicationController.AddHighlightedItem(item);
                }
            }
            if (ListCompareTools.Contains(_applicationController.SelectedItems, typeof(StandardDefinition)))
            {
                var changeSelection = new SelectAndDeselectItemCommand(_applicationController, _standardDefinition, false, this);
                changeSelection.ShouldNotify = this.ShouldNotify;
                changeSelection.Execute();
            }
            else
            {
                _selectionHelper.RestoreSelectedElements();
                if (ShouldNotify)
                {
                    // Unlike Execute, the standards are reported as added, and the selection is
                    // not rewritten to positions.
                    _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.StandardsAddedToDefinition, _standardsToRemove, null, this);
                }
            }
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StandardsAddedToDefinition, _standardsToRemove, null, this);
                _applicationController.NotifyDataChanged(DataChangedEvents.HighlightedItemSelected, null, this);
            }
        }

        public override void RedoExecute()
        {
            // Turns the list back into execution order after the reversal done by UndoExecute.
            _standardDefinitionUpdateDefinitionsCommand.Reverse();
            _applicationController.ClearHighlightedItems();

            if (_reactionsStoreCommand != null)
            {
                // The reaction snapshot is replayed before the collections, the same order as in
                // Execute, and the rearrangement below again runs after all removals.
                _reactionsStoreCommand.RedoExecute();
            }

            foreach (CUndoableCommand standardDefinitionUpdateDefinitionsCommand in _standardDefinitionUpdateDefinitionsCommand)
            {
                standardDefinitionUpdateDefinitionsCommand.RedoExecute();
            }


            if (_reactionsStoreCommand != null)
            {
                _reactionsStoreCommand.RearrangePositions(null);
            }

            if (ListCompareTools.Contains(_applicationController.SelectedItems, typeof(StandardDefinition)))
            {
                var changeSelection = new SelectAndDeselectItemCommand(_applicationController, _standardDefinition, false, this);
                changeSelection.ShouldNotify = this.ShouldNotify;
                changeSelection.Execute();
            }
            else
            {
                _selectionHelper.RestoreSelectedElements();
                // if the standards are removed, re-set them as selected
                RewriteSelectedItems();
                if (ShouldNotify)
                {
                    _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.StandardsRemovedFromDefinition, null, _standardsToRemove, this);
                }
            }
            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StandardsRemovedFromDefinition, null, _standardsToRemove, this);
                _applicationController.NotifyDataChanged(DataChangedEvents.HighlightedItemSelected, null, this);
            }
        }
    }
}
