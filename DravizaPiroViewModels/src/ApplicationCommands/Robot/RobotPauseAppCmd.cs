/*
 * Pauses the robot. CanExecute allows it only outside a continuous project run and only in the
 * Idle or ProjectExecute states. Execute chooses the pause state from the current state, then
 * raises two status notifications: options reload first, then robot-state change, both after the
 * new state is set. Errors go to an error dialog, and CanExecute then returns false.
 */
using System;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.StatusEvents;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    public class RobotPauseAppCmd : ApplicationCommandBase
    {
        /// <summary> Constructor. </summary>
        public RobotPauseAppCmd(IApplicationController appCtrl)
            : base(appCtrl)
        {
        }

        public RobotPauseAppCmd():
            base()
        {
        }

        /// <summary>
        /// Execute action defined in this command.
        /// </summary>
        public override void Execute(object parameter)
        {
            CheckCanExecute(parameter);
            try
            {
                // A running project becomes ProjectPause; any other state, such as Idle, becomes
                // Pause.
                if (_applicationController.RobotState == RobotState.ProjectExecute)
                {
                    _applicationController.RobotState = RobotState.ProjectPause;
                }
                else
                {
                    _applicationController.RobotState = RobotState.Pause;
                }

                // Each notification carries a new StatusNotificationObjectBase instance as its
                // payload.
                _applicationController.NotifyStatus(StatusNotification.ReloadOptions, new StatusNotificationObjectBase());
                _applicationController.NotifyStatus(StatusNotification.RobotStateChanged, new StatusNotificationObjectBase());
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
                // A continuous run blocks pausing whatever the robot state is.
                if (_applicationController.IsContinuousProjectRun)
                {
                    return false;
                }

                // The Idle and ProjectExecute states enable the command.
                if (_applicationController.RobotState == RobotState.Idle ||
                    _applicationController.RobotState == RobotState.ProjectExecute)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                _applicationController.ShowErrorMessageDialog(exc.Message, exc);
                return false;
            }
        }

    }
}
