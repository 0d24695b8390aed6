using System;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// A workflow of one robot step done at once: IsExecute runs ExecuteStep with the event's data,
    /// and the parent gets IsExecuted with what it returns, or IsError with what it throws.
    /// </summary>
    public abstract class RobotStepWorkflow : StateEventQueueProcessorBase
    {
        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            if (eventCommand.NotificationEvent != NotificationEvent.IsExecute)
            {
                HandleDefaultEvent(eventCommand);
                return;
            }
            SwitchState(State.Executing);
            object result;
            try
            {
                result = ExecuteStep(eventCommand.Data);
            }
            catch (Exception e)
            {
                NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(e));
                return;
            }
            SwitchState(State.Finished);
            ParentListener.NotifyEvent(NotificationEvent.IsExecuted, result);
        }

        protected abstract object ExecuteStep(object data);
    }
}
