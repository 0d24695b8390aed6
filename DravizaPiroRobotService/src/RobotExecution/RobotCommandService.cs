using System.ComponentModel.Composition;
using System.Windows.Threading;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;

namespace Draviza.Piro.RobotService.RobotExecution
{
    /// <summary>
    /// Starts and stops the run of the current project on the RobotExecutionHandler. The robot
    /// start command ends with the status notification Ok and the stop command sends Stop; both
    /// come here.
    /// </summary>
    [Export(typeof(IRobotCommandService))]
    public class RobotCommandService : IRobotCommandService, IPartImportsSatisfiedNotification
    {
        [Import]
        private IApplicationController _applicationController;
        [Import]
        private RobotExecutionHandler _robotExecutionHandler;

        /// <summary>
        /// The handler runs the controller's current project, which is the one given.
        /// </summary>
        public void ProcessRobotTransportCommands(Project project, Dispatcher uiDispatcher)
        {
            _applicationController.RobotState = RobotState.Running;
            _robotExecutionHandler.NotifyEvent(NotificationEvent.IsStart);
        }

        public void StopRobot()
        {
            _robotExecutionHandler.NotifyEvent(NotificationEvent.IsStop);
        }

        public void OnImportsSatisfied()
        {
            _applicationController.NotifyStatusEvent += (sender, e) =>
            {
                if (e.StatusNotification == StatusNotification.Ok)
                {
                    ProcessRobotTransportCommands(_applicationController.GetCurrentProject(), _applicationController.Dispatcher);
                }
                else if (e.StatusNotification == StatusNotification.Stop)
                {
                    StopRobot();
                }
            };
        }
    }
}
