/*
 * Remembers the current robot state and subscribes to the controller's status events. It then
 * switches the state to RunningUV and tells the execution handler to resume the UV program. When a
 * UvDeactivation notification arrives, the handler unsubscribes and restores the remembered state.
 * Each state change is followed by a RobotStateChanged notification.
 */
using System;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotExecution;
using Draviza.Piro.ViewModels.ViewModels.Robot;

namespace Draviza.Piro.ViewModels.ApplicationCommands.Robot
{
    /// <summary>
    /// Starts the UV program once its checklist is confirmed: the checklist closes, the robot state
    /// is RunningUV until the program ends (UvDeactivation), and the execution handler runs it.
    /// </summary>
    public class RobotStartUVProgramAppCmd : ApplicationCommandBase
    {
        private readonly RobotUVProgramPreStartDialogViewModel _viewModel;
        /// <summary>
        /// Set in Execute and read back in UvProgramEnded. Each start overwrites it.
        /// </summary>
        private RobotState _stateBeforeUvProgram;

        public RobotStartUVProgramAppCmd(IApplicationController appCtrl, RobotUVProgramPreStartDialogViewModel viewModel)
            : base(appCtrl)
        {
            _viewModel = viewModel;
        }

        public override bool CanExecute(object parameter)
        {
            // The start needs both the checklist's confirmation flag and the controller's
            // robot-state check.
            return _viewModel.IsAdviceRead && _applicationController.IsEnabledForCurrentRobotState;
        }

        public override void Execute(object parameter)
        {
            try
            {
                // CheckCanExecute sits inside the try here, so whatever it throws is shown in the
                // error dialog.
                CheckCanExecute(parameter);
                _viewModel.Close();

                _stateBeforeUvProgram = _applicationController.RobotState;
                // Subscribing before the program is requested means a UvDeactivation raised from
                // then on is seen.
                _applicationController.NotifyStatusEvent += UvProgramEnded;
                SetRobotState(RobotState.RunningUV);
                ApplicationContext.Context().CompositionContainer.GetExportedValue<RobotExecutionHandler>().NotifyEvent(NotificationEvent.IsResumeUvProgram);
            }
            catch (Exception ex)
            {
                _applicationController.ShowErrorMessageDialog(ex.Message, ex);
            }
        }

        private void UvProgramEnded(object sender, NotifyStatusEventArgs e)
        {
            if (e.StatusNotification == StatusNotification.UvDeactivation)
            {
                // Removing the handler makes it act once per start. All other notifications are
                // ignored.
                _applicationController.NotifyStatusEvent -= UvProgramEnded;
                SetRobotState(_stateBeforeUvProgram);
            }
        }

        private void SetRobotState(RobotState state)
        {
            _applicationController.RobotState = state;
            // Setting the property is followed by RobotStateChanged, so status listeners see both
            // the switch to RunningUV and the restore.
            _applicationController.NotifyStatus(StatusNotification.RobotStateChanged, new StatusNotificationObjectBase());
        }
    }
}
