/*
 * Lets the user replace or remove the selected tip racks. Execute chooses its action by parameter:
 * a TipPlate acts as the prototype for swapping every selected TipPlate through an undo-manager
 * command, while the string "removeTipRack" deletes the current selection. Any other parameter
 * does nothing. CanExecute gates both actions on the robot UI state and on a selection made only
 * of TipPlates.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.UndoManagerCommands;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels;

namespace Draviza.Piro.ViewModels.ApplicationCommands
{
    public class ChangeRemoveTipRackApplicationCommand : ApplicationCommandBase
    {
        public ChangeRemoveTipRackApplicationCommand(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);

            if (parameter is TipPlate)
            {
                TipPlate platePrototype = (TipPlate)parameter;

                List<TipPlate> tipPlates = new List<TipPlate>();

                // Items in the selection that are not TipPlates are skipped, so only tip plates
                // are handed to the change command.
                foreach (ModelBase item in _applicationController.SelectedItems)
                {
                    if (item is TipPlate)
                    {
                        tipPlates.Add(item as TipPlate);
                    }
                }

                TipRackChangeCommand command = new TipRackChangeCommand(_applicationController, tipPlates, platePrototype);
                try
                {
                    // The change runs through the undo-manager singleton; any exception it throws
                    // is reported in an error dialog rather than passed to the caller.
                    Draviza.Common.UndoManager.CUndoManager.GetInstance().Execute(command);
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
            else if ((parameter is string) && ((string)parameter == ("removeTipRack")))
            {
                try
                {
                    // Removal acts on the controller's whole current selection, not on the
                    // parameter.
                    _applicationController.DeleteItems();
                }
                catch (Exception ex)
                {
                    _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// CanExecute is needed to decide if TipRackChangeCommand has to be shown or not.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            try
            {
                // While the robot state keeps the UI disabled, the command is unavailable whatever
                // is selected.
                if (!Draviza.Piro.ViewModels.ViewModels.RobotStateToUIBehavior.Instance.IsEnabled)
                {
                    return false;
                }

                if (ListCompareTools.ContainsOnly(_applicationController.SelectedItems, typeof(TipPlate)))
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
                return false;
            }
        }
    }
}
