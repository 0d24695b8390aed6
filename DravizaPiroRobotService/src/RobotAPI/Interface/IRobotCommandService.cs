/*
 * Runs a project's robot transport commands using a WPF dispatcher for the user interface thread,
 * and stops the robot.
 */
using System.Windows.Threading;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.RobotAPI.Interface
{
    public interface IRobotCommandService
    {
        void ProcessRobotTransportCommands(Project project, Dispatcher uiDispatcher);

        void StopRobot();
    }
}
