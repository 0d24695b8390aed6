/*
 * Removes a standard group. CanExecute requires three things: the parameter is a StandardGroup,
 * the project is not password protected, and the DeleteItemFactory delete command for that group
 * allows deletion. Execute only checks the parameter type and then hands over to a new
 * DeleteButtonAppCmd called with a null parameter. The group itself is therefore not passed on,
 * and the delete button command decides what gets removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.DeleteItemCommands;
using Draviza.Piro.Domain;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Standard
{
    public class StandardGroupRemoveAppCmd : ApplicationCommandBase
    {
        /// <summary> Constructor. </summary>
        public StandardGroupRemoveAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        /// <summary>
        /// StandardGroupRemoveAppCmd must be only referenced from XAML.
        /// </summary>
        public StandardGroupRemoveAppCmd():
            base()
        {
        }

        /// <summary>
        /// Check for delete permission
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            try
            {
                if (!(parameter is StandardGroup))
                {
                    return false;
                }

                if (_applicationController.GetCurrentProject().IsPasswordProtected)
                {
                    return false;
                }

                StandardGroup item = parameter as StandardGroup;
                // The factory receives the group both as the target and as the only entry in the
                // deletion list.
                var command = DeleteItemFactory.GetDeleteCommandForItem(item, new List<StandardGroup>() { item });
                
                if (!command.CanDelete())
                {
                    return false;
                }
                return true;
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
            return false;
        }

        public override void Execute(object parameter)
        {
            try
            {
                if (!(parameter is StandardGroup))
                {
                    return;
                }

                DeleteButtonAppCmd deleteCommand = new DeleteButtonAppCmd(_applicationController);
                deleteCommand.Execute(null);
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

    }
}
