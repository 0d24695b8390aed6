/*
 * Removes the positions of the given standard contents from a standard group in an undoable way,
 * and can also remove the group itself once it is empty. The positions are captured in the
 * constructor, so what gets removed is fixed at that point. Execute removes them, runs a nested
 * StandardGroupRemoveUCmd if the group ended up empty and RemoveEmptyStandardGroup is set, and
 * then notifies. UndoExecute reverses these steps in the opposite order.
 */
using System.Collections.Generic;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.UndoManagerCommands.Standards
{
    public class StandardGroupRemoveStandardContentUCmd : CUndoableCommand
    {
        private IApplicationController _applicationController;
        private StandardGroup _standardGroup;
        private StandardGroupRemoveUCmd _standardGroupRemoveCmd;
        /// <summary>
        /// Defaults to false; set it before Execute, because the emptiness check happens only
        /// there.
        /// </summary>
        public bool RemoveEmptyStandardGroup { get; set; }
        private List<Position> _positionsOfContents = new List<Position>();

        public StandardGroupRemoveStandardContentUCmd(IApplicationController appCtrl, StandardGroup group, IEnumerable<StandardContent> contentsToRemove)
        {
            _applicationController = appCtrl;
            _standardGroup = group;
            foreach(StandardContent content in contentsToRemove)
            {
                _positionsOfContents.Add(content.Well.Position);
            }
            RemoveEmptyStandardGroup = false;
        }

        #region Overrides of CUndoableCommand

        public override void Execute()
        {
            foreach(Position posToRemove in _positionsOfContents)
            {
                _standardGroup.RemovePosition(posToRemove);
            }

            if(_standardGroup.Positions.Count < 1 && RemoveEmptyStandardGroup)
            {
                _standardGroupRemoveCmd = new StandardGroupRemoveUCmd(_applicationController, _standardGroup);
                _standardGroupRemoveCmd.ShouldNotify = false;
                // Notification is turned off on the nested command, so the change is reported only
                // through this command's own notification, if any.
                _standardGroupRemoveCmd.Execute();
            }

            if(ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StandardsRemovedFromDefinition, null, _positionsOfContents, this);
            }
        }

        public override void UndoExecute()
        {
            // The group is restored before its positions are re-added, the reverse of Execute. The
            // field stays null when Execute did not remove the group.
            if(_standardGroupRemoveCmd != null)
            {
                _standardGroupRemoveCmd.UndoExecute();
            }

            foreach(Position containerPos in _positionsOfContents)
            {
                _standardGroup.AddPosition(containerPos, -1);
            }

            if(ShouldNotify)
            {
                _applicationController.NotifyDataChanged(DataChangedEvents.DataChanged, DataChangedHint.StandardsAddedToDefinition, _positionsOfContents, null, this);
            }

        }
        #endregion
    }


}
