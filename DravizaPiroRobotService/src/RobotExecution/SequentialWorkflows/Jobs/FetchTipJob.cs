using Draviza.Piro.Domain;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    /// <summary>
    /// Fetches the next available tip of TipVolume through a FetchTipWorkflow.
    /// </summary>
    public class FetchTipJob : WorkflowJob
    {
        public int TipVolume { get; set; }

        public override void Execute()
        {
            Run(new FetchTipWorkflow(), new FetchTipTCmd(new FluidTransport()) { Volume = TipVolume }, NotificationEvent.IsExecute);
        }
    }
}
