using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Moves the head through the coordinates handed over with IsExecute; the parent gets
    /// IsExecuted when the last one is reached, IsError when a move fails.
    /// </summary>
    public class MoveToWorkflow : RobotStepWorkflow
    {
        protected override object ExecuteStep(object data)
        {
            MoveToJob.MoveTo((IList<Coordinates3D>)data);
            return null;
        }
    }
}
