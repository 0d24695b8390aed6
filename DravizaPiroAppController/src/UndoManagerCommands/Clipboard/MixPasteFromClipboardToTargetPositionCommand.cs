using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Clipboard;
using Draviza.Piro.AppController.Clipboard.Exceptions;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.FunctionalAreas;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.Domain;
using System.Text.RegularExpressions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Clipboard
{
    /// <summary>
    /// Pastes every clipboard mix into each target position, moving to the next free position on
    /// the plate when a target is occupied. With two targets and three mixes, six mixes are pasted.
    /// </summary>
    public class MixPasteFromClipboardToTargetPositionCommand : CUndoableCommand
    {
        // saves a referene to the application controller
        private IApplicationController _applicationController;

        // saves the mix contained in the Clipboard
        private List<Mix> _mixesToPaste = null;

        // saves the Position, where the Mix should get inserted into
        private List<Position> _targetPositions = null;

        // helper class
        private SelectedElementsHelper _selectedElementsHelper;

        // saves a list of pasted Mixes
        private List<Mix> _pastedMixes = new List<Mix>();

        // saves a list of Position which received a Mix
        private List<Position> _usedTargetPositions = new List<Position>();

        // undo command used to delete the mix from its location
        private MixesRemoveCommand _removeCommand;

        // gui texts ("copy of")
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "MixPasteFromClipboardToTargetPositionCommand");

        /// <summary>
        /// Initializes a new instance of the <see cref="MixPasteFromClipboardToTargetPositionCommand"/> class.
        /// </summary>
        /// <param name="applicationController">The application controller.</param>
        /// <param name="mixesToPaste">The mixes to paste.</param>
        /// <param name="targetPostion">The target position.</param>
        /// <param name="initType">Type of the Clipboard initialization.</param>
        public MixPasteFromClipboardToTargetPositionCommand(IApplicationController applicationController, IEnumerable<Mix> mixesToPaste,
            Position targetPostion, ClipboardInitType initType)
        {
            _targetPositions = new List<Position>();
            _applicationController = applicationController;
            _mixesToPaste = mixesToPaste.ToList<Mix>();
            // The initialization type is accepted by both constructors but not stored.
            _targetPositions.Add(targetPostion);
            _selectedElementsHelper = new SelectedElementsHelper(applicationController);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MixPasteFromClipboardToTargetPositionCommand"/> class.
        /// </summary>
        /// <param name="applicationController">The application controller.</param>
        /// <param name="mixesToPaste">The mixes to paste.</param>
        /// <param name="targetPositions">The list of target positions.</param>
        /// <param name="initType">Type of the Clipboard initialization.</param>
        public MixPasteFromClipboardToTargetPositionCommand(IApplicationController applicationController, IEnumerable<Mix> mixesToPaste,
            IEnumerable<Position> targetPositions, ClipboardInitType initType)
        {
            _applicationController = applicationController;
            _mixesToPaste = mixesToPaste.ToList<Mix>();
            _targetPositions = targetPositions.ToList<Position>();
            _selectedElementsHelper = new SelectedElementsHelper(applicationController);
        }

        /// <summary>
        /// Executes the command.
        /// </summary>
        public override void Execute()
        {
            // remember what is currently selected
            _selectedElementsHelper.StoreSelectedElements();

            // iterate among target positions
            foreach (Position position in _targetPositions)
            {
                // iterate among mix to paste
                foreach (Mix mix in _mixesToPaste)
                {
                    // get mix area
                    MixArea mixArea = _applicationController.GetCurrentProject().FindFunctionalArea<MixArea>();

                    // get the next free position, where a mix can be pasted to
                    ReadOnlyCollection<Position> freePosList = position.Plate.GetNextFreePositionsIncludingStartPosition(position, 1);

                    // throw exception if no position is available
                    if (freePosList.Count < 1 && position.Plate.GetNextFreePosition() == null)
                    {
                        // Mixes pasted so far in this run are removed before the exception
                        // propagates, so a partial paste leaves the plate as it was.
                        UndoExecute();
                        throw new NoPositionFreeException();
                    }
                    else if (freePosList.Count < 1 && position.Plate.GetNextFreePosition() != null)
                    {
                        // When nothing is free from the target onward, the search restarts from
                        // the plate's first free position.
                        freePosList = position.Plate.GetNextFreePositions(1);
                    }
                    Position freePos = freePosList.First();

                    // add mix to this plate
                    FunctionalAreaAddPositionsCommand addCmd =
                        new FunctionalAreaAddPositionsCommand(new MixArea(), freePosList, _applicationController, false, false);
                    addCmd.Execute();
                    mixArea = _applicationController.GetCurrentProject().FindFunctionalArea<MixArea>();
                    if (mixArea == null)
                    {
                        UndoExecute();
                        throw new NullReferenceException("MixArea is null.");
                    }

                    // adjust names of existing mixes in given position
                    foreach (Content c in mixArea.ContentList)
                    {
                        // Existing content already sitting on the chosen position gets " default"
                        // appended to its name before the pasted mix replaces it.
                        if (freePos == c.Well.Position)
                        {
                            // add default to current name
                            c.DisplayName += " default";
                        }
                    }

                    // get mix to paste
                    Mix mixToPaste = GetMixToPaste(mixArea, mix);
                    // The new mix is marked as a regular item rather than a clone.
                    mixToPaste.IsClone = false;

                    // set the new mix
                    Well well = freePos.Allocation as Well;
                    well.ReplaceContent(mixToPaste as Content);
                    _pastedMixes.Add(mixToPaste);
                    // Each pasted mix and its position are recorded immediately so a later failure
                    // in this loop can undo them.
                    _usedTargetPositions.Add(freePos);

                    // publish AutoPlated wells
                    if (mixToPaste.HasAlternativeWells == true)
                    {
                        mixToPaste.RepopulateAlternativeWells(true);
                        foreach (Well well1 in mixToPaste.AlternativeWells)
                        {
                            // Alternative wells are added without duplicates so each position is
                            // reported only once in the change notification.
                            if (_usedTargetPositions.Contains(well1.Position) == false)
                            {
                                _usedTargetPositions.Add(well1.Position);
                            }
                        }
                    }
                }
            }

            
            if (ShouldNotify == true)
            {
                // inform about changes to the affected elements
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixAdded,
                                                            _usedTargetPositions, null, this);

                // inform about pasted item by selecting it
                SelectAndDeselectItemCommand cmd = new SelectAndDeselectItemCommand(_applicationController,
                    _pastedMixes, false, this);
                cmd.Execute();
            }
        }

        /// <summary>
        /// Gets the mix to paste.
        /// </summary>
        /// <returns></returns>
        private Mix GetMixToPaste(MixArea mixArea, Mix mix)
        {
            // returned Mix
            Mix returnValue;

            // get GUI text
            string copyOf = _moduleTexts.GetText("CopyOf", "Copy");

            // get the current content display name
            string contentDisplayName = mix.DisplayName;
            // Names are tried in order: the original name, then "name - Copy", then "name - Copy
            // (n)" with n one above the highest number found.
            if (mixArea.FindContentForDisplayName(contentDisplayName) == null)
            {
                // if no content with this name is present, create a new mix
                returnValue = mix.CreateNew() as Mix;
            }
            else
            {
                // if content with this name is present, extend the name
                contentDisplayName += " - " + copyOf;
                if (mixArea.FindContentForDisplayName(contentDisplayName) == null)
                {
                    // "(name) - copy"
                    returnValue = mix.CreateNew() as Mix;
                    returnValue.DisplayName = contentDisplayName;
                }
                else
                {
                    // A name already ending in "(digits)" loses that suffix so numbering restarts
                    // from the base name instead of nesting brackets.
                    Match trailingMatch = Regex.Match(contentDisplayName, @"^.*\(\d+\)$");
                    if (trailingMatch.Success == true)
                    {
                        // remove trailing "(\d+)"
                        contentDisplayName = Regex.Replace(contentDisplayName, @" \(\d+\)$", "");
                    }

                    // get all content matching this display name (and count)
                    ReadOnlyCollection<Content> list = mixArea.FindContentMatchingDisplayName(contentDisplayName);
                    int count = 1;
                    foreach (Content item in list)
                    {
                        Match match = Regex.Match(item.DisplayName, @"^.*\((\d+)\)$");
                        if (match.Success == true)
                        {
                            string value = match.Groups[1].Value;
                            // With matches "Mix - Copy (1)" and "Mix - Copy (3)", count ends at 4;
                            // numbers are not reused to fill gaps.
                            if (int.Parse(value) >= count)
                            {
                                count = int.Parse(value) + 1;
                            }
                        }
                    }

                    // "(name) - copy (1)", "(name) - copy (2)"
                    contentDisplayName = contentDisplayName + " (" + count + ")";
                    returnValue = mix.CreateNew() as Mix;
                    returnValue.DisplayName = contentDisplayName;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Undoes the execution.
        /// </summary>
        public override void UndoExecute()
        {
            // remove items
            _removeCommand = new MixesRemoveCommand(_pastedMixes, _applicationController);
            // A new remove command is built on every undo and kept so redo can reverse exactly
            // that removal.
            _removeCommand.ShouldNotify = false;
            _removeCommand.Execute();

            if (ShouldNotify == true)
            {
                // inform about the removed element
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixRemoved,
                                                         null, _usedTargetPositions, this);
            }

            // restore selected items
            _selectedElementsHelper.RestoreSelectedElements();

            if (ShouldNotify == true)
            {
                // notify the UI for the SelectionChanged event being invoked
                _applicationController.NotifyDataChanged(DataChangedEvents.SelectionChanged, DataChangedHint.ItemsSelected,
                    _selectedElementsHelper.SelectedItems, null, this);
            }
        }

        /// <summary>
        /// Re-excecutes the command.
        /// </summary>
        public override void RedoExecute()
        {
            // Redo restores the mixes by undoing the stored removal instead of pasting again, so
            // names and positions stay as first pasted.
            _removeCommand.UndoExecute();

            if (ShouldNotify == true)
            {
                // inform about changes to the affected elements
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixAdded,
                    _usedTargetPositions, null, this);

                // inform about pasted item by selecting it
                SelectAndDeselectItemCommand cmd = new SelectAndDeselectItemCommand(_applicationController,
                    _pastedMixes, false, this);
                cmd.Execute();
            }
        }
    }
}
