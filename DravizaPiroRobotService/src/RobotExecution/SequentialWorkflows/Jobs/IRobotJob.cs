/*
 * A robot job gets the application controller and the robot API through Init and is run by the
 * parameterless Execute.
 */
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.RobotService.RobotAPI.Interface;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    public interface IRobotJob
    {
        void Init(IApplicationController applicationController, IRobotAPI robotApi);

        void Execute();
    }
}
