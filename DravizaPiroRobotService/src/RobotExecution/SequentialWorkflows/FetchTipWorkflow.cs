using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.RobotService.Exceptions;
using Draviza.Piro.RobotService.PathFinder;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Fetches the first available tip of the volume the FetchTipTCmd asks for (any tip when it
    /// asks for none), marks it unavailable and makes it the loaded tip. The parent gets IsExecuted,
    /// or IsError when no such tip is left or the robot fails.
    /// </summary>
    public class FetchTipWorkflow : RobotStepWorkflow
    {
        protected override object ExecuteStep(object data)
        {
            int volume = ((FetchTipTCmd)TransportCommand).Volume;
            Tip tip = ApplicationController.GetCurrentProject().FindFunctionalArea<TipArea>().Positions
                .Select(position => position.Allocation as Tip)
                .FirstOrDefault(t => t != null && t.TipState == TipState.Available && (volume == 0 || t.Volume == volume));
            if (tip == null)
            {
                throw new NoTipLeftException("No tip of volume " + volume + " left on the base plate.");
            }

            RobotApi.FetchTip(tip);

            tip.TipState = TipState.Unavailable;
            ExecutionParamHolder.GetInstance().LoadedTip = tip;
            ApplicationController.GetCurrentProject().RegisterExecutionEvent(new RobotExecutionEvent(TransportCommand));
            return null;
        }
    }
}
