/*
 * Aspirates one command as a state machine driven by events from its parent. A start event checks
 * the source's remaining volume unless the start came as IsAspirateWithoutRemainingVolumeCheck. It
 * then either runs a MixWorkflow child, whose IsExecuted leads to the aspiration, or aspirates
 * directly. A successful aspiration lowers the well's remaining volume, marks the tip used and
 * registers an execution event. The parent then gets a synchronous IsAspiration and then
 * IsExecuted. A NotEnoughFluidLeftException is reported as IsSourceWellEmpty; any other exception
 * goes to the base handling as IsError.
 */
using System;
using System.Collections.Generic;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.Exceptions;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Aspirates an AspirateFluidTCmd: mixes the source first when the command asks for it, moves
    /// over the source well and aspirates its volume plus the additional volume of the
    /// AspirationWorkflowData, giving back at once what the data says. IsExecute first checks that
    /// the well's known remaining volume suffices; a source without enough fluid is reported to
    /// the parent as IsSourceWellEmpty, a source with enough for a fuller tip as
    /// IsRecreateTransportListBasedOnRemainingVolume.
    /// </summary>
    public class AspirationWorkflow : StateEventQueueProcessorBase
    {
        /// <summary>
        /// Extra volumes for this run, set at the start event; zeros when the event carries no
        /// AspirationWorkflowData.
        /// </summary>
        private AspirationWorkflowData _aspirationWorkflowData;

        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            // The cast runs for every event, so this workflow only takes AspirateFluidTCmd
            // commands.
            var aspirateFluidTCmd = (AspirateFluidTCmd)TransportCommand;
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsExecute:
                case AspirateNotificationEvent.AspirateEnum.IsAspirateWithoutRemainingVolumeCheck:
                    if (CurrentState != State.Idling)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                        break;
                    }
                    _aspirationWorkflowData = eventCommand.Data as AspirationWorkflowData ?? new AspirationWorkflowData(0, 0);
                    var remainingVolume = aspirateFluidTCmd.SourceWell.RemainingVolume;
                    // A remaining volume of 0 or less skips both checks, and the well is aspirated
                    // without them.
                    if (eventCommand.NotificationEvent == NotificationEvent.IsExecute && remainingVolume > 0)
                    {
                        // For example, a working volume of 50 with 15 extra needs 65: a remaining
                        // 100 passes, a remaining 60 reports the well empty; exactly 65 passes
                        // because the test is strict.
                        if (remainingVolume < aspirateFluidTCmd.WorkingVolume + _aspirationWorkflowData.AdditionalAspirationVolume)
                        {
                            ReportSourceWellEmpty(aspirateFluidTCmd.SourceWell);
                            break;
                        }
                        // A multidispensing tip that could take more of the source's remaining
                        // dispensions has the handler recreate the list; it then aspirates again
                        // without this check.
                        if (aspirateFluidTCmd.IsMultidispensing && !ApplicationContext.Context().GetInstance<RobotExecutionHandler>()
                                .IsTipCompletelyFilledForRemainingTransports(aspirateFluidTCmd.SourceWell, aspirateFluidTCmd.HumanPresentedVolume, remainingVolume))
                        {
                            // Finishes without aspirating. The data goes up through
                            // AccumulatedFluidTransportWorkflow, which passes it on, and comes
                            // back with the next IsAspirate.
                            SwitchState(State.Finished);
                            ParentListener.NotifyEvent(NotificationEvent.IsRecreateTransportListBasedOnRemainingVolume, _aspirationWorkflowData);
                            break;
                        }
                    }
                    // Mixing comes first; the MixWorkflow's IsExecuted then leads to Aspirate.
                    if (aspirateFluidTCmd.CountMixingAtAspiration > 0)
                    {
                        SwitchState(State.Mixing);
                        ChildEventQueueProcessor = new MixWorkflow();
                        ChildEventQueueProcessor.Init(this, ApplicationController, aspirateFluidTCmd, RobotApi);
                        ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute, aspirateFluidTCmd.SourceWell);
                        break;
                    }
                    Aspirate(aspirateFluidTCmd);
                    break;
                case NotificationEvent.Enum.IsExecuted:
                    // The mixing before the aspiration is done.
                    DisposeChildProcessor();
                    Aspirate(aspirateFluidTCmd);
                    break;
                default:
                    if (!HandleDefaultEvent(eventCommand))
                    {
                        Logger.Error("Invalid notification event received! " + eventCommand.NotificationEvent);
                    }
                    break;
            }
        }

        private void Aspirate(AspirateFluidTCmd aspirateFluidTCmd)
        {
            SwitchState(State.Aspirating);
            var well = aspirateFluidTCmd.SourceWell;
            var tip = ExecutionParamHolder.GetInstance().LoadedTip;
            // The same total is aspirated and later subtracted from the well's remaining volume.
            var volume = aspirateFluidTCmd.WorkingVolume + _aspirationWorkflowData.AdditionalAspirationVolume;
            try
            {
                MoveAboveWell(RobotApi, well, tip);
                // Aspirates between the well's lower and upper edge heights for the loaded tip,
                // with level sensing as the controller sets it.
                RobotApi.AspirateVolume(volume, well.GetRobotLowerEdgeCoordinatesForTip(tip, 500).Z,
                    well.GetRobotUpperEdgeCoordinatesForTip(tip).Z, ApplicationController.ShouldDoLevelsensing, aspirateFluidTCmd.Viscosity);
                if (_aspirationWorkflowData.DispensingVolumeAfterAspiration > 0)
                {
                    // Only a positive amount is given back, while the tip is still over the source
                    // well.
                    RobotApi.DispenseVolumeNoPumpReset(_aspirationWorkflowData.DispensingVolumeAfterAspiration, aspirateFluidTCmd.Viscosity);
                }
            }
            catch (NotEnoughFluidLeftException)
            {
                ReportSourceWellEmpty(well);
                return;
            }
            catch (Exception ex)
            {
                // On any other failure the well, the tip and the project are left unchanged.
                HandleDefaultEvent(new EventCommand(NotificationEvent.IsError, new RobotErrorNotification(ex)));
                return;
            }
            // Only wells with a known, positive volume are tracked, and the result never goes
            // below zero; for example, a remaining 40 minus 65 gives 0.
            if (well.RemainingVolume > 0)
            {
                well.RemainingVolume = Math.Max(0, well.RemainingVolume - volume);
            }
            tip.IsUsed = true;
            ApplicationController.GetCurrentProject().RegisterExecutionEvent(new RobotExecutionEvent(aspirateFluidTCmd));
            SwitchState(State.Finished);
            // IsAspiration is sent synchronously, before the queued IsExecuted.
            ParentListener.NotifySyncEvent(new EventCommand(NotificationEvent.IsAspiration));
            ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
        }

        private void ReportSourceWellEmpty(Well well)
        {
            SwitchState(State.Finished);
            ParentListener.NotifyEvent(NotificationEvent.IsSourceWellEmpty, well);
        }

        /// <summary>
        /// Lifts the tip to the upper Z position unless it is over the well already, then lowers
        /// it to the well's upper edge.
        /// </summary>
        internal static void MoveAboveWell(IRobotAPI robotApi, Well well, Tip tip)
        {
            // Dispense also uses this, as a static helper. The lift is added only when the tip is
            // at another XY and lower than the upper Z position; at the same XY it goes straight
            // to the well's upper edge.
            var positions = new List<Coordinates3D>();
            var currentCoordinates = robotApi.GetCurrentCoordinates();
            if (!robotApi.AreCoordinatesEqual(well.Position.RobotCoordinates, currentCoordinates.to2D()) &&
                currentCoordinates.Z < robotApi.UpperZPosition)
            {
                positions.Add(new Coordinates3D(currentCoordinates.to2D(), robotApi.UpperZPosition));
            }
            positions.Add(well.GetRobotUpperEdgeCoordinatesForTip(tip));
            MoveToJob.MoveTo(positions);
        }

        /// <summary>
        /// Adds the start event that skips the remaining-volume checks; the handling is otherwise
        /// the same as for IsExecute.
        /// </summary>
        public class AspirateNotificationEvent : NotificationEvent
        {
            public class AspirateEnum : Enum
            {
                public const int IsAspirateWithoutRemainingVolumeCheck = 1;
            }

            protected AspirateNotificationEvent(int value, string name) : base(value, name)
            {
            }

            public static readonly AspirateNotificationEvent IsAspirateWithoutRemainingVolumeCheck =
                new AspirateNotificationEvent(AspirateEnum.IsAspirateWithoutRemainingVolumeCheck, "IsAspirateWithoutRemainingVolumeCheck");
        }
    }
}
