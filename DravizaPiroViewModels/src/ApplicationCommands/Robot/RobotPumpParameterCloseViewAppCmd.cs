/*
 * Closes the pump-parameter service view. The single-argument constructor leaves the view model
 * null, and in that case Execute only runs the base CheckCanExecute and closes nothing.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot {
    public class RobotPumpParameterCloseViewAppCmd : ApplicationCommandBase {
        private readonly RobotPumpParameterServiceViewModel _viewModel;

        public RobotPumpParameterCloseViewAppCmd(IApplicationController appCtrl) : base(appCtrl) {}


        public RobotPumpParameterCloseViewAppCmd(IApplicationController applicationController,
                                                 RobotPumpParameterServiceViewModel viewModel) : base(applicationController) {
            _viewModel = viewModel;
        }


        public override void Execute(object parameter) {
            // CheckCanExecute is not wrapped in try, so its exceptions reach the caller.
            CheckCanExecute(parameter);
            if (_viewModel != null) {
                _viewModel.Close();
            }
        }
    }
}
