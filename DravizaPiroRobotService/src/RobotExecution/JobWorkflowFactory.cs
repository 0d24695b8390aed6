/*
 * Chooses the workflow for a transport command by testing its runtime type in a fixed order,
 * creating a new workflow instance on each call. The first matching test wins. A command that
 * matches no test gets RegisterOnlyWorkflow, which records it as executed without running any
 * robot job.
 */
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows;

namespace Draviza.Piro.RobotService.RobotExecution
{
    /// <summary>
    /// Gives the workflow that executes a transport command.
    /// </summary>
    public static class JobWorkflowFactory
    {
        public static StateEventQueueProcessorBase GetWorkflowForTransportCommand(TransportCommandBase transportCommand)
        {
            // Accumulated and empty-source-well transports share one workflow.
            if (transportCommand is AccumulatedFluidTransportTCmd || transportCommand is EmptySourceWellFluidTransportTCmd)
                return new AccumulatedFluidTransportWorkflow();
            if (transportCommand is AspirateFluidTCmd)
                return new AspirationWorkflow();
            if (transportCommand is DispenseFluidTCmd)
                return new DispenseWorkflow();
            if (transportCommand is PerformMixingTCmd)
                return new MixWorkflow();
            if (transportCommand is PerformUnknownVolumeFluidTransportTCmd)
                return new UnknownVolumeFluidTransportWorkflow();
            if (transportCommand is FetchTipTCmd)
                return new FetchTipWorkflow();
            if (transportCommand is DisposeTipTCmd)
                return new DisposeTipWorkflow();
            if (transportCommand is ParkTCmd)
                return new MoveToHomePositionWorkflow();
            var waitTCmd = transportCommand as SpecialCommandWaitTCmd;
            if (waitTCmd != null)
            {
                // The wait command's flag picks the worker. The cast gives both branches of the
                // conditional a common type.
                return waitTCmd.IsWaitingForUserConfirmation
                    ? (StateEventQueueProcessorBase)new SpecialTransportWaitUserConfirmationWorker()
                    : new SpecialTransportWaitTimerWorker();
            }
            // Any command type not tested above lands here.
            return new RegisterOnlyWorkflow();
        }

        /// <summary>
        /// A command that asks nothing of the robot (a skipped dispension, a reset of reaction
        /// contents) is recorded as executed.
        /// </summary>
        private class RegisterOnlyWorkflow : StateEventQueueProcessorBase
        {
            /// <summary>
            /// Only IsExecute is intercepted: the command is registered on the current project,
            /// then passed on as IsVirtualMode instead of IsExecute. Every other event goes to
            /// HandleDefaultEvent unchanged.
            /// </summary>
            protected override void HandleStateTransition(EventCommand eventCommand)
            {
                if (eventCommand.NotificationEvent == NotificationEvent.IsExecute)
                {
                    ApplicationController.GetCurrentProject().RegisterExecutionEvent(new RobotExecutionEvent(TransportCommand));
                    eventCommand = new EventCommand(NotificationEvent.IsVirtualMode);
                }
                HandleDefaultEvent(eventCommand);
            }
        }
    }
}
