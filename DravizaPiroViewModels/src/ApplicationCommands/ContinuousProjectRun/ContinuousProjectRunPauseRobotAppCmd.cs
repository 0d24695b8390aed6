/*
 * Asks the continuous-run logic to pause the robot by posting a status notification. The command
 * is available only while the robot is running and the execution controller view model is in the
 * continuous project run state.
 */
using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ViewModels.Misc;

namespace Draviza.Piro.ViewModels.ApplicationCommands.ContinuousProjectRun
{
    public class ContinuousProjectRunPauseRobotAppCmd : ApplicationCommandBase
    {
        public ContinuousProjectRunPauseRobotAppCmd(IApplicationController appCtrl) : base(appCtrl) { }

        public override void Execute(object parameter)
        {
            // Execute does not call CheckCanExecute; it only posts ContinuousRunPauseRobot and
            // leaves the pause itself to the receivers of that status.
            _applicationController.NotifyStatus(StatusNotification.ContinuousRunPauseRobot);
        }

        public override bool CanExecute(object parameter)
        {
            try
            {
                ApplicationContext ac = ApplicationContext.Context();

                // Both conditions must hold, so a running robot whose controller view model is in
                // any other state yields false; failed lookups land in the catch, which shows the
                // error and also returns false.
                if ((_applicationController.RobotState == RobotState.RobotRun) && (ac.GetInstance<RobotExecutionControllerViewModel>().ControllerState == RobotExecutionControllerViewModel.RobotControllerState.ExecutingContinuousProjectRun))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                _applicationController.ShowErrorMessageDialog(e.Message, e);
            }
            return false;
        }
    }
}
