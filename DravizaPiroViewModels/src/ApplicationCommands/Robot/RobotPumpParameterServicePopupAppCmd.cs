/*
 * Opens the pump parameter service dialog behind a password prompt. The command is tied to an
 * EnterPasswordViewModel. Execute does nothing while that view model reports an invalid password;
 * otherwise it closes the password dialog and shows the service dialog. The service dialog comes
 * from the composition container and is owned by the main window's view. CanExecute always returns
 * true, so the password check in Execute is the only gate.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.Password;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    /// <summary>
    /// Open the pump parameter service dialog after a valid password has been entered.
    /// </summary>
    public class RobotPumpParameterServicePopupAppCmd : ApplicationCommandBase
    {
        /// <summary>
        /// The password dialog whose IsPasswordValid gates Execute; only the two-argument
        /// constructor sets it.
        /// </summary>
        EnterPasswordViewModel _viewModel;

        /// <summary> Constructor. </summary>
        public RobotPumpParameterServicePopupAppCmd(IApplicationController appCtrl, EnterPasswordViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public RobotPumpParameterServicePopupAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public RobotPumpParameterServicePopupAppCmd()
        {
        }

        /// <summary>
        /// Execute action defined in this command.
        /// </summary>
        public override void Execute(object parameter)
        {
            try
            {
                //
                // If wrong password then Exit.
                //
                if (_viewModel.IsPasswordValid == false)
                {
                    return;
                }

                _viewModel.Close();

                ApplicationContext appCtx = ApplicationContext.Context();
                MainWindowViewModel mainWindowViewModel = appCtx.CompositionContainer.GetExportedValue<MainWindowViewModel>();
                RobotPumpParameterServiceViewModel viewModel = appCtx.CompositionContainer.GetExportedValue<RobotPumpParameterServiceViewModel>();

                // The main window's view is passed as the owner of the service dialog.
                viewModel.ShowDialog(mainWindowViewModel.View);
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
        }

        /// <summary>
        /// Define whether this command can execute the requested action.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            try
            {
                return true;
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
            }
            return false;
        }
    }
}
