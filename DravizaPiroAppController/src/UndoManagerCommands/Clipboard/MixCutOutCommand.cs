/*
 * Undoable cut of one or more mixes. It removes them through an inner MixesRemoveCommand while
 * keeping the removed Mix objects filled with their pre-removal content. Execute must run before
 * UndoExecute or RedoExecute, because it creates the inner command and the selection snapshot
 * those methods reuse. The inner command is silenced, so each step raises its own single
 * data-changed notification when ShouldNotify is set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Services;
using System.Linq;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.AppController.UndoManagerCommands.Mixes;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;

namespace Draviza.Piro.AppController.UndoManagerCommands.Clipboard
    {
    public class MixCutOutCommand : CUndoableCommand
        {
        private IApplicationController _applicationController = null;
        /// <summary>
        /// The input is copied with ToList, so the caller's collection can change without affecting
        /// what is cut, undone or redone.
        /// </summary>
        private List<Mix> _mixesToCut = null;

        #region Internal Commands
        private MixesRemoveCommand _mixesRemoveCommand = null;
        #endregion

        private SelectedElementsHelper _selectedElementsHelper = null;
        
        public MixCutOutCommand(IApplicationController appCtrl, IEnumerable<Mix> mixesToCut)
            {
            _applicationController = appCtrl;
            _mixesToCut = mixesToCut.ToList();
            }

        public override void Execute()
            {
            // The selection is captured before anything is removed so UndoExecute can restore it.
            // RedoExecute reuses this snapshot and does not take a new one.
            _selectedElementsHelper = new SelectedElementsHelper(_applicationController);
            _selectedElementsHelper.StoreSelectedElements();
                        
            // Make deep copies for the clipboard
            Dictionary<Mix, Mix> dicBeforeAfterCut = new Dictionary<Mix, Mix>();
            // Clones are taken before the removal because the copy-back below depends on the
            // content as it was beforehand. A mix listed twice in the input makes Add throw.
            foreach (Mix mixToCut in _mixesToCut)
                {
                Mix cutMix = mixToCut.Clone() as Mix;
                dicBeforeAfterCut.Add(mixToCut, cutMix);
                }

            // Remove the Mix(es)
            _mixesRemoveCommand = new MixesRemoveCommand(_mixesToCut, _applicationController);
            // The inner command is silenced so observers get only this command's notification, not
            // a second one from the inner removal.
            _mixesRemoveCommand.ShouldNotify = false;
            _mixesRemoveCommand.Execute();

            // Restore the content of the removed Mix(es) from the copies
            foreach (Mix originalToCutMix in dicBeforeAfterCut.Keys)
                {
                Mix cutMix = dicBeforeAfterCut[originalToCutMix];
                // Content is copied onto the original objects rather than replacing them, so
                // _mixesToCut, which the notifications and undo use, still points at mixes that
                // hold their content.
                cutMix.CopyTo(originalToCutMix);
                }

            if (ShouldNotify)
                {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixRemoved, null, _mixesToCut, this, false);
                }
            }

        public override void UndoExecute()
            {
            // First remove all mix component from the Mix in order to relase all collected items.
            MixComponent mixComponentToRemove = null;
            foreach (Mix cutMix in _mixesToCut)
                {
                // Components are removed from last to first until none remain, which needs
                // RemoveComponent to shrink Components for the loop to end. This runs before the
                // inner undo puts the mixes back.
                while (cutMix.Components.Count > 0)
                    {
                    mixComponentToRemove = cutMix.Components[cutMix.Components.Count - 1];
                    cutMix.RemoveComponent(mixComponentToRemove);
                    }
                }

            // This throws if Execute never ran, because the inner command is only created there.
            _mixesRemoveCommand.UndoExecute();

            _selectedElementsHelper.RestoreSelectedElements();

            if (ShouldNotify)
                {
                // Reports the same mixes as added, mirroring the removal notification raised by
                // Execute and RedoExecute.
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixAdded, _mixesToCut, null, this, false);
                }
            }

        public override void RedoExecute()
            {
            // Make deep copies for the Mix('s)
            Dictionary<Mix, Mix> dicBeforeAfterCut = new Dictionary<Mix, Mix>();
            foreach (Mix mixToCut in _mixesToCut)
                {
                // Clones reflect the content at redo time, which may differ from what Execute saw
                // if the mixes were edited after undo.
                Mix cutMix = mixToCut.Clone() as Mix;
                dicBeforeAfterCut.Add(mixToCut, cutMix);
                }

            // Remove again the Mix('s).
            _mixesRemoveCommand.RedoExecute();

            // Restore the content of the removed Mix(es) from the copies
            foreach (Mix originalToCutMix in dicBeforeAfterCut.Keys)
                {
                Mix cutMix = dicBeforeAfterCut[originalToCutMix];
                cutMix.CopyTo(originalToCutMix);
                }

            if (ShouldNotify)
                {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.MixRemoved, null, _mixesToCut, this, false);
                }
            }
        }
    }
