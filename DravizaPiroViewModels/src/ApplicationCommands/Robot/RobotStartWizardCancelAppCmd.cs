using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    /// <summary>
    /// Cancels the robot start: the checklist tells that the start was cancelled and closes.
    /// </summary>
    public class RobotStartWizardCancelAppCmd : ApplicationCommandBase
    {
        private readonly RobotStartWizardViewModel _viewModel;

        public RobotStartWizardCancelAppCmd(IApplicationController appCtrl, RobotStartWizardViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            _viewModel.Cancel();
        }
    }
}
