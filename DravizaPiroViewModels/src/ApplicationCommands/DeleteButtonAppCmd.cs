using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.DeleteItemCommands;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands.DeleteItemUndoableCommands;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    /// <summary>
    /// Deletes the item given as parameter, or else the selected items (Delete button, Delete key,
    /// the tree's remove entries): each kind through its delete command, all in one undoable step.
    /// What may not go stays, and the first reason is shown. A selection no delete command takes
    /// (plates) goes to the controller.
    /// </summary>
    public class DeleteButtonAppCmd : ApplicationCommandBase
    {
        public DeleteButtonAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override bool CanExecute(object parameter)
        {
            Project project = _applicationController.GetCurrentProject();
            return _applicationController.IsEnabledForCurrentRobotState && project != null && !project.IsPasswordProtected
                && ItemsToDelete(parameter).Count > 0;
        }

        private List<ModelBase> ItemsToDelete(object parameter)
        {
            return parameter is ModelBase ? new List<ModelBase> { (ModelBase)parameter } : _applicationController.SelectedItems.ToList();
        }

        /// <param name="parameter">The item to delete; null, or "deleteKey" from the Delete key, for the selection.</param>
        public override void Execute(object parameter)
        {
            try
            {
                // The Delete key with nothing that may go does nothing.
                if ("deleteKey".Equals(parameter) && !CanExecute(parameter))
                    return;
                CheckCanExecute(parameter);
                var deletion = new CUndoableCommandCollection();
                var deleted = new List<ModelBase>();
                string reason = string.Empty;
                bool isAnyKindDeletable = false;

                // A standard content is a sample too, so the kinds are the exact types, in the
                // order they were selected; an item another kind's command took along is left out.
                foreach (var kind in ItemsToDelete(parameter).GroupBy(item => item.GetType()))
                {
                    DeleteItemBaseCommand command = DeleteItemFactory.GetDeleteCommandForItem(kind.First(), kind.Except(deleted));
                    if (command == null)
                        continue;

                    isAnyKindDeletable = true;
                    if (command.CanDelete())
                    {
                        deleted.AddRange(command.AllDeletableItems);
                        deletion.AddCommand(command.GetUndoableDeletionCommand());
                    }
                    if (reason == string.Empty)
                        reason = command.UnableToDeleteReason;
                }

                if (!isAnyKindDeletable)
                {
                    _applicationController.DeleteItems();
                    return;
                }
                if (reason != string.Empty)
                    _applicationController.ShowWarningMessageDialog(reason, false);
                // A dilution content's command notifies by itself and lists nothing as deleted.
                if (deletion.Commands.Count > 0)
                {
                    deletion.AddCommand(new MultipleItemsDeletedDataChangedCmd(_applicationController, deleted));
                    CUndoManager.GetInstance().Execute(deletion);
                }
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
