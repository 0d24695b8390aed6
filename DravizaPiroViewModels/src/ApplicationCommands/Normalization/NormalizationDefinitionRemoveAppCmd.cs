/*
 * Deletes a normalization definition through the undo manager. Both CanExecute and Execute ask
 * DeleteItemFactory for a delete command built from the definition and a one-item list holding it,
 * and continue only when that command's CanDelete succeeds. Execute then takes the command's
 * undoable deletion, treats it as a collection, sets ShouldNotify on each sub-command and runs the
 * collection in one undo-manager call. CanExecute also refuses when the current project is
 * password protected. Exceptions in either method go to the error dialog, and CanExecute then
 * answers false.
 */
using System;
using System.Collections.Generic;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController.DeleteItemCommands;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.AppController.UndoManagerCommands.Normalization;
using Draviza.Common.Utils;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Normalization
{
    public class NormalizationDefinitionRemoveAppCmd : ApplicationCommandBase
    {
        /// <summary> Constructor. </summary>
        public NormalizationDefinitionRemoveAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public NormalizationDefinitionRemoveAppCmd()
        {
        }

        /// <summary>
        /// Delete selected item.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                // Execute accepts any NormalizationDefinition, including derived types, while
                // CanExecute accepts only the exact type.
                if (!(parameter is NormalizationDefinition))
                {
                    return;
                }
                // The factory receives the definition both as the target and as the only entry in
                // the list of items being deleted.
                var command = DeleteItemFactory.GetDeleteCommandForItem(parameter as NormalizationDefinition,
                                                                        new List<ModelBase>()
                                                                            {
                                                                                parameter as
                                                                                NormalizationDefinition
                                                                            });
                // CanDelete collects what the deletion takes.
                if (!command.CanDelete())
                {
                    return;
                }
                // The cast relies on the deletion command being a CUndoableCommandCollection. Any
                // other result gives null, the loop below throws, and the catch shows the error
                // dialog.
                CUndoableCommandCollection undoableCommands = command.GetUndoableDeletionCommand() as CUndoableCommandCollection;
                foreach (CUndoableCommand subCommand in undoableCommands.Commands)
                {
                    subCommand.ShouldNotify = true;
                }

                // The whole collection goes to the undo manager as a single command, not
                // sub-command by sub-command.
                CUndoManager.GetInstance().Execute(undoableCommands);
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        /// <summary>
        /// Check for delete permission
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            // The exact-type test rejects subclasses. Because the password check runs before the
            // factory call, a protected project never builds a delete command here.
            if (parameter == null
                || parameter.GetType() != typeof(NormalizationDefinition)
                || _applicationController.GetCurrentProject().IsPasswordProtected)
            {
                return false;
            }
            try
            {
                var command = DeleteItemFactory.GetDeleteCommandForItem(parameter as NormalizationDefinition,
                                                                        new List<ModelBase>()
                                                                            {
                                                                                parameter as
                                                                                NormalizationDefinition
                                                                            });
                return command.CanDelete();
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
            return false;
        }

    }
}
