using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    /// <summary>
    /// Drops the loaded tip into the project's waste box through a DisposeTipWorkflow.
    /// </summary>
    public class DisposeTipJob : WorkflowJob
    {
        public override void Execute()
        {
            Run(new DisposeTipWorkflow(), new DisposeTipTCmd(new FluidTransport()), NotificationEvent.IsExecute);
        }
    }
}
