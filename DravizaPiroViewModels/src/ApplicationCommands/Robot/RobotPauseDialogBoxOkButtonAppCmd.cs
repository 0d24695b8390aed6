/*
 * Handles the OK button of the robot pause dialog by closing the PauseDialogBoxViewModel supplied
 * at construction.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    public class RobotPauseDialogBoxOkButtonAppCmd : ApplicationCommandBase
    {
        private PauseDialogBoxViewModel _parentViewModel;

        public RobotPauseDialogBoxOkButtonAppCmd(IApplicationController appCtrl, PauseDialogBoxViewModel viewModel)
            : base(appCtrl)
        {
            _parentViewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // Closing acts on the stored view model, not on the parameter; errors during close
                // go to an error dialog.
                _parentViewModel.Close();
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }
    }
}
