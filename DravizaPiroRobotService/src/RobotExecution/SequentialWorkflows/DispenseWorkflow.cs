/*
 * Dispenses one command in response to IsExecute. It moves above the target well with
 * AspirationWorkflow.MoveAboveWell, dispenses, registers an execution event and sends the parent a
 * synchronous IsDispensation. It then either runs a MixWorkflow child or sends IsExecuted to
 * itself, so both paths finish through the same IsExecuted case. Any exception from moving or
 * dispensing goes to the base handling as IsError, and nothing is registered then.
 */
using System;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.PathFinder;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Dispenses a DispenseFluidTCmd over its target well (a DispenseAllFluidTCmd gives all the
    /// tip holds), then mixes the target when the command asks for it.
    /// </summary>
    public class DispenseWorkflow : StateEventQueueProcessorBase
    {
        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            var dispenseFluidTCmd = (DispenseFluidTCmd)TransportCommand;
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsExecute:
                    // A second start while busy is logged and ignored.
                    if (CurrentState != State.Idling)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                        break;
                    }
                    SwitchState(State.Dispensing);
                    try
                    {
                        var tip = ExecutionParamHolder.GetInstance().LoadedTip;
                        AspirationWorkflow.MoveAboveWell(RobotApi, dispenseFluidTCmd.TargetWell, tip);
                        if (dispenseFluidTCmd is DispenseAllFluidTCmd)
                        {
                            RobotApi.DispenseAll();
                        }
                        else
                        {
                            // The volume is the command's volume adjusted to the pump's step
                            // resolution, dispensed at the well's upper edge height for the loaded
                            // tip.
                            RobotApi.DispenseVolume(dispenseFluidTCmd.GetRealDispenseVolumeBasedOnSteps(ApplicationController.RobotParam.PumpResolution),
                                dispenseFluidTCmd.TargetWell.GetRobotUpperEdgeCoordinatesForTip(tip).Z, dispenseFluidTCmd.Viscosity);
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleDefaultEvent(new EventCommand(NotificationEvent.IsError, new RobotErrorNotification(ex)));
                        break;
                    }
                    // Registered only after the dispense succeeded.
                    ApplicationController.GetCurrentProject().RegisterExecutionEvent(new RobotExecutionEvent(dispenseFluidTCmd));
                    ParentListener.NotifySyncEvent(new EventCommand(NotificationEvent.IsDispensation));
                    if (dispenseFluidTCmd.CountMixingAtDispension > 0)
                    {
                        SwitchState(State.Mixing);
                        ChildEventQueueProcessor = new MixWorkflow();
                        ChildEventQueueProcessor.Init(this, ApplicationController, dispenseFluidTCmd, RobotApi);
                        ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute, dispenseFluidTCmd.TargetWell);
                        break;
                    }
                    // No mixing asked: IsExecuted goes to this workflow itself, so the same
                    // finishing code runs as after a mix.
                    NotifyEvent(NotificationEvent.IsExecuted);
                    break;
                case NotificationEvent.Enum.IsExecuted:
                    // Dispensed, and mixed where asked.
                    DisposeChildProcessor();
                    // DisposeChildProcessor also runs here when no child was started.
                    SwitchState(State.Finished);
                    ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
                    break;
                default:
                    if (!HandleDefaultEvent(eventCommand))
                    {
                        Logger.Error("Invalid notification event received! " + eventCommand.NotificationEvent);
                    }
                    break;
            }
        }
    }
}
