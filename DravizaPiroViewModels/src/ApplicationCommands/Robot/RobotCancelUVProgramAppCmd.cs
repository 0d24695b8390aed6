/*
 * Keeps the checklist's view model given at construction, and Execute only calls its Cancel.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    /// <summary>
    /// Closes the UV program's checklist without starting the program.
    /// </summary>
    public class RobotCancelUVProgramAppCmd : ApplicationCommandBase
    {
        private readonly RobotUVProgramPreStartDialogViewModel _viewModel;

        public RobotCancelUVProgramAppCmd(IApplicationController appCtrl, RobotUVProgramPreStartDialogViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override void Execute(object parameter)
        {
            // Neither CheckCanExecute nor a try is used here, so an exception from Cancel reaches
            // the caller.
            _viewModel.Cancel();
        }
    }
}
