using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Helpers;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    /// <summary>
    /// Removes standard contents from a group and removes the whole group once it becomes empty.
    /// Undo restores the group, the contents, the selection and the stored reactions.
    /// </summary>
    public class StandardGroupRemoveStandardContentsUCmd: CUndoableCommand
    {
        private IApplicationController _applicationController;
        private StandardGroup _standardGroup;
        private List<StandardContent> _standardContentsToRemove;
        private List<Position> _positionsOfStandardContents = new List<Position>();
        private SelectedElementsHelper _selectionHelper;
        private StandardGroupRemoveUCmd _removeStandardGroupCmd;
        private ReactionDefinitionsStoreCommand _reactionsStoreCommand;


        public StandardGroupRemoveStandardContentsUCmd(IApplicationController appCtrl, IEnumerable<StandardContent> contents, StandardGroup group)
        {
            this._applicationController = appCtrl;
            this._standardGroup = group;
            this._standardContentsToRemove = contents.ToList();
            // The helper is created here, but the selection is stored only when Execute runs.
            this._selectionHelper = new SelectedElementsHelper(appCtrl);

            foreach (var item in _standardContentsToRemove)
            {
                // Positions are collected up front so notifications still name them after removal.
                this._positionsOfStandardContents.Add((item.Well as Allocation).Position);
            }
        }

        public override void Execute()
        {
            _selectionHelper.StoreSelectedElements();

            // store the reactions for performance reasons
            var reactionArea = this._applicationController.GetCurrentProject().FindFunctionalArea<Piro.Domain.ReactionArea>();

            if (reactionArea != null)
            {
                // Snapshot of the reaction definitions, taken before removal so undo can put them
                // back. Errors are not shown.
                _reactionsStoreCommand = new ReactionDefinitionsStoreCommand(_applicationController);
                _reactionsStoreCommand.ShowErrorMessages = false;
                _reactionsStoreCommand.Execute();
            }

            // remove the standard content from group
            foreach (var scon in _standardContentsToRemove)
            {
                // Contents must be removed first, because the emptiness check below depends on the
                // remaining positions.
                this._standardGroup.RemovePosition((scon.Well as Allocation).Position);
            }

            // if no items are left after removal of std contents
            // remove the full group
            if (_standardGroup.Positions.Count < 1)
            {
                _removeStandardGroupCmd = new StandardGroupRemoveUCmd(_applicationController, _standardGroup);
                // Runs silently; the single notification at the end covers it.
                _removeStandardGroupCmd.ShouldNotify = false;
                _removeStandardGroupCmd.Execute();
            }

            // A null argument rearranges all positions.
            if (reactionArea != null)
                reactionArea.RearrangePositions(targetPos: null);

            // select deselect elements
            if (_removeStandardGroupCmd == null) // group items only deselected if group is still there
                new SelectAndDeselectItemCommand(_applicationController, _standardGroup, false, this) { ShouldNotify = ShouldNotify }.Execute();
            else
                // select deselect source items
                new SelectAndDeselectItemCommand(_applicationController, _standardContentsToRemove, false, this) { ShouldNotify = ShouldNotify }.Execute();

            // notify - first deselecting is done by the internal commands silently, thus the external will appear at last
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesRemovedFromGroup, null, _positionsOfStandardContents, this, shouldNotifyParent: false);
        }

        public override void UndoExecute()
        {
            // undo removal of group, if removed
            if (_removeStandardGroupCmd != null)
                _removeStandardGroupCmd.UndoExecute();

            // add the std contents back to group
            foreach (var scon in _standardContentsToRemove)
            {
                // Contents are added back after the group is restored, since they need the group
                // to exist. Position -1 is passed for each.
                this._standardGroup.AddPosition((scon.Well as Allocation).Position, insertAt: -1);
            }

            // Restores the selection before the reactions are undone.
            _selectionHelper.RestoreSelectedElements();

            if (_reactionsStoreCommand != null)
                _reactionsStoreCommand.UndoExecute();

            // notify - first deselecting is done by the internal commands silently, thus the external will appear at last
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesAddedToGroup, _positionsOfStandardContents, null, this, shouldNotifyParent: false);
        }

        public override void RedoExecute()
        {
            // remove std content from group
            foreach (var scon in _standardContentsToRemove)
            {
                // Redo repeats the removal order: contents first, then the group.
                this._standardGroup.RemovePosition((scon.Well as Allocation).Position);
            }

            // redo removal of group, if removed
            if (_removeStandardGroupCmd != null)
                _removeStandardGroupCmd.RedoExecute();

            // rearrange positions
            if (_reactionsStoreCommand != null)
                _reactionsStoreCommand.RearrangePositions(null);
            else
            {
                var reactionArea = this._applicationController.GetCurrentProject().FindFunctionalArea<Piro.Domain.ReactionArea>();
                if (reactionArea != null)
                    reactionArea.RearrangePositions(targetPos: null);
            }

            // select deselect source items
            new SelectAndDeselectItemCommand(_applicationController, _standardContentsToRemove, false, this) { ShouldNotify = false }.Execute();

            // notify - first deselecting is done by the internal commands silently, thus the external will appear at last
            if (ShouldNotify)
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SamplesRemovedFromGroup, null, _positionsOfStandardContents, this, shouldNotifyParent: false);
        }
    }
}
