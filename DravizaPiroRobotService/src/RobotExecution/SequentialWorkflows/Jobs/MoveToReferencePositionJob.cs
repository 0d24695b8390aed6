using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    /// <summary>
    /// Brings the robot to its home position through a MoveToHomePositionWorkflow.
    /// </summary>
    public class MoveToReferencePositionJob : WorkflowJob
    {
        public override void Execute()
        {
            Run(new MoveToHomePositionWorkflow(), new ParkTCmd(new FluidTransport()), NotificationEvent.IsExecute);
        }
    }
}
