/*
 * CanDelete walks the selection, skips anything that is not a StandardGroup, and refuses any group
 * that is the source of an outgoing fluid transport. It records each other group once, both in
 * _groupsToDelete and as a deletable item. GetUndoableDeletionCommand turns that list into a
 * collection of StandardGroupRemoveUCmd, one per group, in selection order, each with its own
 * notification switched off. The list lives in the instance, so CanDelete must run before the
 * command is built; otherwise the collection is empty.
 */
using System.Collections.Generic;
using Draviza.Common.Texts;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.Standards;
using Draviza.Piro.Domain;

namespace Draviza.Piro.AppController.DeleteItemCommands
{
    /// <summary>
    /// Deletes standard groups. A group that is the source of a fluid transport (a reaction) is
    /// refused; the standards of a deleted group stay with their standard definitions.
    /// </summary>
    public class StandardGroupDeleteCommand : DeleteItemBaseCommand
    {
        /// <summary>
        /// Groups accepted by CanDelete, without duplicates; the only input of the deletion
        /// command.
        /// </summary>
        private List<StandardGroup> _groupsToDelete = new List<StandardGroup>();
        private ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", typeof(StandardGroupDeleteCommand).Name);

        public StandardGroupDeleteCommand(IApplicationController appCtrl, IEnumerable<ModelBase> allSelected)
            : base(appCtrl, allSelected)
        {
        }

        public override bool CanDelete()
        {
            bool result = false;

            foreach (ModelBase selectedItem in AllSelectedItems)
            {
                StandardGroup group = selectedItem as StandardGroup;
                if (group == null)
                    continue;

                // Only outgoing transports count: the group must not be the source of a reaction.
                if (Project.FindFluidTransportsForPositionGroup(group, FluidTransportDirection.Outgoing).Count > 0)
                {
                    // The reason is set once, by the first refused group.
                    if (_unableToDeleteReason == string.Empty)
                        _unableToDeleteReason = _moduleTexts.GetText("UnableToDeleteSomeStandardGroups_AlreadyInUse", "Unable to delete some of the selected standard groups because they are used in reactions. Please delete the reactions first.");
                }
                else
                {
                    // Set for every accepted group, even one already in the list, so a repeated
                    // group still yields true.
                    result = true;
                    // Guards against the same group being selected twice or CanDelete running
                    // again on this instance.
                    if (!_groupsToDelete.Contains(group))
                    {
                        _groupsToDelete.Add(group);
                        AddDeletableItems(group);
                    }
                }
            }

            // True if at least one group was accepted, even when others were refused.
            return result;
        }

        public override CUndoableCommand GetUndoableDeletionCommand()
        {
            CUndoableCommandCollection cmdCol = new CUndoableCommandCollection();

            foreach (StandardGroup group in _groupsToDelete)
            {
                StandardGroupRemoveUCmd removeCmd = new StandardGroupRemoveUCmd(ApplicationController, group);
                // Each removal runs silently.
                removeCmd.ShouldNotify = false;
                cmdCol.AddCommand(removeCmd);
            }

            return cmdCol;
        }
    }
}
