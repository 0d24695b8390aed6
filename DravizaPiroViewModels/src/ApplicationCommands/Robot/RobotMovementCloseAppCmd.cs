/*
 * Cleans up and closes the robot movement view model that the command was given at construction.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    public class RobotMovementCloseAppCmd : ApplicationCommandBase
    {
        private RobotMovementViewModel _robotMovementViewModel;

        /// <summary>
        /// This constructor attaches no view model, so Execute only runs CheckCanExecute.
        /// </summary>
        public RobotMovementCloseAppCmd(IApplicationController appCtrl) : base(appCtrl) { }

        public RobotMovementCloseAppCmd(IApplicationController applicationController, RobotMovementViewModel robotMovementViewModel)
            : base(applicationController)
        {
            _robotMovementViewModel = robotMovementViewModel;
        }

        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            // The null check covers instances built with the single-argument constructor, for
            // which Execute has nothing to close.
            if (_robotMovementViewModel != null)
            {
                _robotMovementViewModel.CleanUp();
                _robotMovementViewModel.Close();
            }
        }
    }
}
