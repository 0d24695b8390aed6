/*
 * Creates a storage definition through the undo manager. Only a parameter whose ToString() is
 * exactly "fromTree" builds a StorageCreateUCommand; for any other parameter, including null, no
 * command is built and nothing runs. A PositionAlreadyUsedException is shown as an information
 * message, looked up by the exception message as key with a fixed sentence as fallback. Any other
 * exception shows its message and stack trace in the error dialog.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Common.UndoManager;
using Draviza.Piro.Domain;
using Draviza.Piro.AppController;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Exceptions;
using Draviza.Common.Texts;
using Draviza.Piro.AppController.UndoManagerCommands.Storages;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Storage
{
    public class StorageDefinitionAddAppCmd : ApplicationCommandBase
    {
        /// <summary> Constructor. </summary>
        public StorageDefinitionAddAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// Execute the command.
        /// </summary>
        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                CUndoableCommand command = null;
                // The null test comes first because calling ToString() on null would throw.
                if (parameter != null && parameter.ToString().Equals("fromTree"))
                {
                    command = new StorageCreateUCommand(_applicationController);
                }
                else
                {
                    _applicationController.SelectedItems.ContainsOnly(typeof(Position));
                }
                if (command != null)
                {
                    CUndoManager manager = CUndoManager.GetInstance();
                    manager.Execute(command);
                }

            }
            catch (PositionAlreadyUsedException posException)
            {
                ModuleTextsCache cache = new ModuleTextsCache("Piro", "StorageDefinitionAddAppCmd");
                string translated = cache.GetText(posException.Message, "Unable to create a storage definition.");
                _applicationController.ShowInfoMessageDialog(translated);
            }
            catch (Exception exc)
            {
                // No exception object is passed; the stack trace travels inside the message text
                // instead.
                _applicationController.ShowErrorMessageDialog(exc.Message + "\n" + exc.StackTrace, null);
            }
        }

    }
}
