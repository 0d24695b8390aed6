using System.ComponentModel.Composition;
using System.Waf.Foundation;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.ViewModels.ApplicationCommands;

namespace Draviza.Piro.ViewModels.ViewModels.Misc
{
    /// <summary>
    /// Follows a run through the run's status notifications: a finished run is saved with its
    /// post-run reports; in a continuous run of two projects, when a project ends the next one is
    /// loaded and started, unless a pause was asked for, in which case the run waits for the start
    /// command to continue.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class RobotExecutionControllerViewModel : Model
    {
        public enum RobotControllerState
        {
            Idle,
            ExecutingContinuousProjectRun,
            PausingContinuousProjectRun
        }

        private readonly IApplicationController _applicationController;
        private RobotControllerState _controllerState;

        [ImportingConstructor]
        public RobotExecutionControllerViewModel(IApplicationController applicationController)
        {
            _applicationController = applicationController;
            _applicationController.NotifyStatusEvent += OnNotifyStatusEvent;
        }

        public RobotControllerState ControllerState
        {
            get { return _controllerState; }
            set
            {
                _controllerState = value;
                RaisePropertyChanged("ControllerState");
            }
        }

        private void OnNotifyStatusEvent(object sender, NotifyStatusEventArgs e)
        {
            switch (e.StatusNotification)
            {
                case StatusNotification.ContinuousRunPauseRobot:
                    if (ControllerState == RobotControllerState.ExecutingContinuousProjectRun)
                    {
                        ControllerState = RobotControllerState.PausingContinuousProjectRun;
                    }
                    break;
                case StatusNotification.RunFinished:
                    // The executed project is saved with its post-run reports.
                    new SaveProjectApplicationCommand(_applicationController).Execute("robotFinished");
                    break;
                case StatusNotification.ProjectFinishedDuringContinuousRunNotification:
                    if (ControllerState == RobotControllerState.PausingContinuousProjectRun)
                    {
                        _applicationController.RobotState = RobotState.Pausing;
                    }
                    else if (ControllerState == RobotControllerState.ExecutingContinuousProjectRun)
                    {
                        ApplicationContext.Context().GetInstance<MainWindowViewModel>().LoadNextContinuousProjectAndExecuteIt(false);
                    }
                    break;
            }
        }
    }
}
