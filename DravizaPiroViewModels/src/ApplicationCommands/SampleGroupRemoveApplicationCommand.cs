/*
 * Removes the selected sample group through the undo manager. CanExecute requires three things:
 * the selection holds only sample groups, the project is not password protected, and the delete
 * command from DeleteItemFactory allows deletion. Execute repeats the selection check and then
 * runs a SampleGroupRemoveCommand. When the group is still in use, the exception's message is
 * appended to a translated prefix and shown as information rather than as an error.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Common.UndoManager;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.DeleteItemCommands;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Common.Texts;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class SampleGroupRemoveApplicationCommand : ApplicationCommandBase
    {
        /// <summary> Constructor. </summary>
        public SampleGroupRemoveApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Remove sample group.
        /// </summary>
        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                // ContainsOnly checks the types across the whole selection, but only the first
                // selected item is removed below, even when several sample groups are selected.
                if (!_applicationController.SelectedItems.ContainsOnly(typeof(SampleGroup)))
                {
                    return;
                }

                SampleGroup sampleGroup = ((_applicationController.SelectedItems[0]) as SampleGroup);
                if (sampleGroup == null)
                {
                    return;
                }

                CUndoableCommand command = new SampleGroupRemoveCommand(sampleGroup, _applicationController);
                CUndoManager undoManager = CUndoManager.GetInstance();
                undoManager.Execute(command);
            }
            catch (SampleGroupInUseException posExc)
            {
                // The prefix is looked up by key in the Piro module under the
                // SampleGroupTreeNodeContext section, with the English sentence as fallback. The
                // exception message is then appended after the prefix's trailing colon and space.
                ModuleTextsCache cache = new ModuleTextsCache("Piro", "SampleGroupTreeNodeContext");
                string translated = cache.GetText("SampleGroupInUseException", "Unable to delete sample group because the following groups use the sample group: ");
                string translatedMessage = posExc.Message;
                _applicationController.ShowInfoMessageDialog(translated + translatedMessage);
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
            try
            {
                if ( _applicationController.SelectedItems.ContainsOnly(typeof(SampleGroup)) == false ||
                    _applicationController.GetCurrentProject().IsPasswordProtected)
                {
                    return false;
                }

                SampleGroup sampleGroup = ((_applicationController.SelectedItems[0]) as SampleGroup);
                if (sampleGroup == null)
                {
                    return false;
                }

                // CanExecute checks whether deletion is allowed through DeleteItemFactory, while
                // Execute removes the group with SampleGroupRemoveCommand directly.
                DeleteItemBaseCommand command = DeleteItemFactory.GetDeleteCommandForItem(sampleGroup, ListHelper.GetList(sampleGroup));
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
