/*
 * Removes a standard group from the project's standard area as an undoable step. Reactions first
 * drop the group as a transport source through a child command, then the group leaves the area and
 * the selection, and its index is kept. Undo inserts the group back at that index and then undoes
 * the child command. Redo replays the child command and removes the group again, reusing the area
 * found by Execute. Execute must run before undo or redo, since the area, the index and the child
 * command are only set there.
 */
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Reactions;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    /// <summary>
    /// Removes a standard group from the standard area and from the reactions it is a source of.
    /// The standards stay where they are: they belong to their standard definitions. Undo puts the
    /// group back at its former index.
    /// </summary>
    public class StandardGroupRemoveUCmd : CUndoableCommand
    {
        private readonly IApplicationController _applicationController;
        private readonly StandardGroup _standardGroup;
        private StandardArea _standardArea;
        /// <summary>
        /// Taken before the removal, so undo can put the group back in its old place among the
        /// area's groups.
        /// </summary>
        private int _groupIndex;
        private ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd _removeSourceFromAllReactionsUCmd;

        public StandardGroupRemoveUCmd(IApplicationController appCtrl, StandardGroup standardGroup)
        {
            _applicationController = appCtrl;
            _standardGroup = standardGroup;
        }

        public override void Execute()
        {
            // Looked up on each Execute and kept, because undo and redo work on this same area
            // without looking it up again.
            _standardArea = _applicationController.GetCurrentProject().FindFunctionalArea<StandardArea>();

            // Reactions stop referring to the group while it is still part of the area.
            _removeSourceFromAllReactionsUCmd = new ReactionDefinitionRemoveITransportSourceFromAllReactionsUCmd(_standardGroup, _applicationController);
            // The child sends no notification of its own; this command sends one at the end
            // instead.
            _removeSourceFromAllReactionsUCmd.ShouldNotify = false;
            _removeSourceFromAllReactionsUCmd.IsSampleGroup = false;
            _removeSourceFromAllReactionsUCmd.Execute();

            // Must be read before RemovePositionGroup, while the group is still in the list.
            _groupIndex = _standardArea.PositionGroups.IndexOf(_standardGroup);
            _standardArea.RemovePositionGroup(_standardGroup);
            // Without this, the removed group would stay in the current selection.
            _applicationController.RemoveSelectedItem(_standardGroup);

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SampleGroupRemoved,
                    null, ListHelper.GetList(_standardGroup), this);
            }
        }

        public override void UndoExecute()
        {
            // The group goes back before the reactions are restored, the reverse of Execute, so
            // the restored reactions refer to a group that is in the area again.
            _standardArea.InsertPositionGroup(_standardGroup, _groupIndex);
            _removeSourceFromAllReactionsUCmd.UndoExecute();

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SampleGroupAdded,
                    ListHelper.GetList(_standardGroup), null, this);
            }
        }

        public override void RedoExecute()
        {
            // Same order as Execute: reactions first, then the area. The index is not read again,
            // because undo put the group back at that same index.
            _removeSourceFromAllReactionsUCmd.RedoExecute();
            _standardArea.RemovePositionGroup(_standardGroup);
            _applicationController.RemoveSelectedItem(_standardGroup);

            if (ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.SampleGroupRemoved,
                    null, ListHelper.GetList(_standardGroup), this);
            }
        }
    }
}
