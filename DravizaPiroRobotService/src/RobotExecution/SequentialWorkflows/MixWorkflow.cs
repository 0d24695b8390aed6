/*
 * Runs one mixing step of a fluid transport as a state machine driven by queued notification
 * events. An IsExecute with a well either moves straight above it, when its fluid level is known,
 * or first moves to the upper edge and runs level sensing to measure that level. Either path ends
 * in IsExecuteOnlyMix, which mixes in the well, then cleans the tip, optionally dips it, and
 * reports IsExecuted to the parent. Movement and level sensing are delegated to child workflows
 * whose IsExecuted reply advances the state. Pause, resume, stop and error events are forwarded to
 * the active child or handled by restarting or finishing the step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.Communication;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.PathFinder.Exceptions;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// State machine for a single mix; it is driven only through HandleStateTransition and holds
    /// the well and timing data between events.
    /// </summary>
    public class MixWorkflow : StateEventQueueProcessorBase
    {
        /// <summary>
        /// Well being mixed; replaced by the Well carried in every IsExecute and IsExecuteOnlyMix
        /// event and reused when a resumed step re-sends IsExecute.
        /// </summary>
        private Well _wellToMix;

        // used to determine the volume in target well after level sensing
        private int _volumeInWell;

        #region Stopwatches

        /// <summary>
        /// Runs from IsExecute until IsFinished, so it covers movement, level sensing, mixing,
        /// cleaning and dipping of one step.
        /// </summary>
        private Stopwatch _mixingOverheadStopwatch = new Stopwatch();
        /// <summary>
        /// Covers only the RobotApi.Mix call; it is subtracted from the overhead time and divided
        /// by the mixing count for the per-cycle figure.
        /// </summary>
        private Stopwatch _mixingStopwatch = new Stopwatch();

        #endregion

        /// <summary>
        /// Exposes the same field the event handlers overwrite, so a value set here is replaced by
        /// the next IsExecute or IsExecuteOnlyMix.
        /// </summary>
        public Well WellToMix
        {
            get { return _wellToMix; }
            set { _wellToMix = value; }
        }

        protected override void InitLogger()
        {
            Logger = new Logger(this, "MixWorkflow");
        }

        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            // Shared parameter holder whose LoadedTip supplies the tip-dependent Z offsets used
            // below.
            ExecutionParamHolder instance = ExecutionParamHolder.GetInstance(); 
            // The event is compared by its integer value, so both the base NotificationEvent
            // constants and the MixNotificationEvent constants can be matched in one switch.
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsClean:
                    {
                        // A clean event ends the workflow through the base class handling rather
                        // than a mix-specific path.
                        HandleDefaultStopWorkflow();
                        break;
                    }
                case NotificationEvent.Enum.IsCleanTip:
                    {
                        Logger.Info("Cleaning tip event received...");
                        // The state must be CleaningTip before HandleCleanTipWorkflow runs,
                        // because the IsDip it queues is only accepted from CleaningTip.
                        SwitchState(State.CleaningTip);

                        HandleCleanTipWorkflow();
                        break;
                    }
                case NotificationEvent.Enum.IsDip:
                    {
                        Logger.Info("Dipping into fluid to remove drop at tip...");
                        // Dipping is only valid straight after tip cleaning; from any other state
                        // the event is logged and ignored.
                        if (CurrentState != State.CleaningTip)
                        {
                            LogInvalidStateTransition(eventCommand.NotificationEvent, State.CleaningTip);
                            break;
                        }
                        SwitchState(State.Dipping);
                        HandleDippingWorkflow();
                        break;
                    }
                case NotificationEvent.Enum.IsFinished:
                    {
                        // Stops total timing; the mixing stopwatch was already stopped inside
                        // MixFluid.
                        _mixingOverheadStopwatch.Stop();
                        if (ParentListener != null)
                        {
                            // Reported overhead is total time minus pure mixing time, e.g. 12000
                            // ms total and 4000 ms mixing report 8000 ms, flagged as overhead
                            // through the last constructor argument.
                            if (_mixingOverheadStopwatch.ElapsedMilliseconds > 0)
                            {
                                var overheadRunTimeInformation = new TransportRunTimeInformation(TransportCommand,
                                    (int)(_mixingOverheadStopwatch.ElapsedMilliseconds - _mixingStopwatch.ElapsedMilliseconds), false, true);
                                ParentListener.NotifySyncEvent(new EventCommand(NotificationEvent.IsTransportFinishedForRunTimeEvaluation,
                                    overheadRunTimeInformation));
                            }
                            // With a parent, completion is reported upward and the parent owns
                            // disposal; without one the workflow disposes itself.
                            ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
                            break;
                        }
                        NotifyDispose();
                        break;
                    }
                case NotificationEvent.Enum.IsError:
                    {
                        Logger.Error("Is error notification event received.");
                        Logger.Error("Current state: " + CurrentState);
                        switch ((int)CurrentState)
                        {
                            // During level sensing a NotEnoughFluidLeftException is not treated as
                            // a failure: the step finishes normally and no mixing is done.
                            case MixState.MixEnum.LevelSensing:
                                if (eventCommand.Data is RobotErrorNotification
                                    && (eventCommand.Data as RobotErrorNotification).Exception
                                       is NotEnoughFluidLeftException)
                                {
                                    Logger.Info(
                                        "Error received is: Not enough fluid left exception.");

                                    NotifyEvent(NotificationEvent.IsFinished);
                                    break;
                                }
                                if (ParentListener != null)
                                {
                                    ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError,
                                                                                eventCommand.Data));
                                }
                                // Any other level sensing error is passed to the parent with its
                                // original data before entering ProcessingError.
                                SwitchState(State.ProcessingError); 
                                break;
                            // Errors in every other state follow the same pattern: forward to the
                            // parent if present, then switch to ProcessingError.
                            default:
                                {
                                    if (ParentListener != null)
                                    {
                                        ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError,
                                                                                    eventCommand.Data));
                                    }

                                    SwitchState(State.ProcessingError);
                                    break;
                                }
                        }
                        break;
                    }
                case NotificationEvent.Enum.IsVirtualMode:
                    {
                        HandleVirtualMode();
                        break;
                    }
                case NotificationEvent.Enum.IsExecute:
                    {
                        // LevelSensing is accepted as a start state as well as Idling, which lets
                        // a level sensing run be restarted.
                        if (CurrentState != State.Idling
                            && CurrentState != MixState.LevelSensing)
                        {
                            LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                            break;
                        }
                        try
                        {
                            _mixingOverheadStopwatch.Reset();
                            // Overhead timing restarts on each IsExecute, so a step re-executed
                            // after resume is timed from the new start.
                            _mixingOverheadStopwatch.Start();

                            var wellToMix = eventCommand.Data as Well;
                            _wellToMix = wellToMix;
                            // A fluid level above zero means the level is already known and level
                            // sensing is skipped; zero or less takes the level sensing path below.
                            if (_wellToMix.FluidLevelInWell > 0)
                            {
                                Coordinates xyPos = wellToMix.Position.RobotCoordinates;
                                // Target Z is 500 above the tip-adjusted lower edge of the well at
                                // the well's XY position.
                                int zPos = wellToMix.GetRobotLowerEdgeCoordinatesForTip(instance.LoadedTip, 0).Z + 500;
                                Coordinates3D parkingCoords = new Coordinates3D(xyPos, zPos);

                                SwitchState(State.MovingToTarget);

                                Coordinates3D currentPos = RobotApi.GetCurrentCoordinates();
                                List<Coordinates3D> positions = new List<Coordinates3D>();

                                //don't let the tip collide with anything when repositioning in XY (y)
                                if (!RobotApi.AreCoordinatesEqual(xyPos, currentPos.to2D()) && RobotApi.GetCurrentCoordinates().Z < RobotApi.UpperZPosition)
                                    positions.Add(new Coordinates3D(currentPos.to2D(), RobotApi.UpperZPosition));

                                positions.Add(parkingCoords);
                                // The child MoveToWorkflow receives this workflow as its parent;
                                // its IsExecuted reply arrives in the IsExecuted case while the
                                // state is MovingToTarget.
                                ChildEventQueueProcessor = new MoveToWorkflow();
                                ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);
                                ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsExecute,
                                                                                      positions));
                            }
                            else
                            {
                                SwitchState(MixState.MovingToTargetForLevelSensing);
                                MoveToTargetForLevelSensing();
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions while planning the move, including a null or non-Well
                            // event payload, are turned into an IsError event on this workflow's
                            // own queue.
                            NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(e));
                        }

                        break;
                    }
                case NotificationEvent.Enum.IsExecuteOnlyMix:
                    {
                        // Mixing can start directly from Idling, after a completed move
                        // (MovingToTarget) or after level sensing.
                        if (CurrentState != State.Idling && CurrentState != State.MovingToTarget &&
                            CurrentState != MixState.LevelSensing)
                        {
                            LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                            break;
                        }

                        _wellToMix = eventCommand.Data as Well;
                        SwitchState(State.Mixing);
                        MixFluid();
                        break;
                    }
                case MixNotificationEvent.MixEnum.IsLevelSensing:
                    {
                        // Level sensing may only start once the move to the upper edge has
                        // finished.
                        if (CurrentState != MixState.MovingToTargetForLevelSensing)
                        {
                            LogInvalidStateTransition(eventCommand.NotificationEvent, MixState.MovingToTargetForLevelSensing);
                            break;
                        }

                        SwitchState(MixState.LevelSensing);
                        DoLevelSensing();
                        break;
                    }
                case NotificationEvent.Enum.IsPause:
                    {
                        // Pause is accepted in any state; PreviousState is then used by IsResume
                        // to decide how to continue.
                        SwitchState(State.Pausing);
                        if (ChildEventQueueProcessor != null)
                        {
                            ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsPause));
                        }

                        break;
                    }
                case NotificationEvent.Enum.IsResume:
                    {
                        // Resume is only valid from a plain pause or from a pause in the home
                        // position.
                        if (CurrentState != State.Pausing && CurrentState != State.PausingInHomePosition)
                        {
                            LogInvalidStateTransition(eventCommand.NotificationEvent, State.Pausing);
                            break;
                        }

                        // After a pause in the home position the tip is no longer at the well, so
                        // the interrupted state cannot simply be resumed and is mapped to a new
                        // action.
                        if (CurrentState == State.PausingInHomePosition)
                        {
                            switch ((int) PreviousState)
                            {
                                // A pause during mixing or tip cleaning counts the mix as done:
                                // the child is dropped and completion is reported.
                                case State.Enum.Mixing:
                                case State.Enum.CleaningTip:
                                    DisposeChildProcessor();
                                    if (ParentListener != null)
                                    {
                                        ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
                                    }
                                    else
                                    {
                                        NotifyDispose();
                                    }
                                    break;
                                // A pause during level sensing replaces the tip before starting
                                // over, because the old tip may already have touched the fluid.
                                case MixState.MixEnum.LevelSensing:
                                    DisposeChildProcessor();
                                    DisposeAndFetchNewTipBeforeResumingLevelSensing();
                                    break;
                                // An interrupted move is restarted from scratch by going back to
                                // Idling and re-sending IsExecute with the same well.
                                case State.Enum.MovingToTarget:
                                case MixState.MixEnum.MovingToTargetForLevelSensing:
                                    DisposeChildProcessor();
                                    SwitchState(State.Idling);
                                    NotifyEvent(NotificationEvent.IsExecute, _wellToMix);
                                    break;
                                // If the tip exchange child still exists it is resumed in place;
                                // otherwise the whole step restarts from IsExecute.
                                case MixState.MixEnum.DisposingAndFetchingTip:
                                    if (ChildEventQueueProcessor != null)
                                    {
                                        SwitchState(PreviousState);
                                        ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsResume);
                                    }
                                    else
                                    {
                                        SwitchState(State.Idling);
                                        NotifyEvent(NotificationEvent.IsExecute, _wellToMix);
                                    }
                                    break;
                                default:
                                    {
                                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                                        DisposeChildProcessor();
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            // A plain pause returns to the state that was active before pausing
                            // and lets the child continue.
                            SwitchState(PreviousState);
                            if (ChildEventQueueProcessor != null)
                            {
                                ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsResume));
                            }
                        }

                        break;
                    }
                case NotificationEvent.Enum.IsStop:
                    {
                        SwitchState(State.Stopping);

                        // Stop is delegated to an active child; with no child running, the parent
                        // is told at once that the workflow has stopped.
                        if (ChildEventQueueProcessor != null)
                        {
                            ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsStop));
                        }
                        else if (ParentListener != null)
                        {
                            ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsStopped));
                        }

                        break;
                    }
                case NotificationEvent.Enum.IsExecuted:
                    {
                        // Every IsExecuted comes from a finished child, so the child is disposed
                        // before the state decides the next step.
                        DisposeChildProcessor();

                        // Only states that start a child can receive IsExecuted; in all others the
                        // event is logged and ignored.
                        if (CurrentState != State.MovingToTarget && CurrentState != MixState.MovingToTargetForLevelSensing
                            && CurrentState != MixState.LevelSensing && CurrentState != MixState.DisposingAndFetchingTip)
                        {
                            LogInvalidStateTransition(eventCommand.NotificationEvent, State.MovingToTarget);
                            break;
                        }

                        switch ((int)CurrentState)
                        {
                            // Move above a well with known fluid level has finished, so mixing
                            // starts.
                            case State.Enum.MovingToTarget:
                                {
                                    NotifyEvent(NotificationEvent.IsExecuteOnlyMix, _wellToMix);
                                    break;
                                }
                            // Move to the upper edge has finished, so level sensing starts.
                            case MixState.MixEnum.MovingToTargetForLevelSensing:
                                {
                                    NotifyEvent((NotificationEvent)MixNotificationEvent.IsLevelSensing);
                                    break;
                                }
                            case MixState.MixEnum.LevelSensing:
                                {
                                    // Level sensing dips the tip into the fluid, so the loaded tip
                                    // is marked as used.
                                    ExecutionParamHolder.GetInstance().LoadedTip.IsUsed = true;

                                    // The level sensing child returns the Z where fluid was
                                    // detected; a payload that is not Coordinates3D causes a
                                    // NullReferenceException here.
                                    int tipZPos = (eventCommand.Data as Coordinates3D).Z;
                                    // Fluid height is the detected tip-end Z minus the well's
                                    // lower edge Z, e.g. a tip end at 4200 and a lower edge at
                                    // 1000 give 3200.
                                    int levelSensingPumpValue = tipZPos.toTipEndCoordinate(ExecutionParamHolder.GetInstance().LoadedTip)
                                                                - _wellToMix.GetRobotLowerEdgeCoordinates(0).Z;

                                    // A height of zero or less means no measurable fluid, so the
                                    // step finishes without mixing.
                                    if (levelSensingPumpValue <= 0)
                                    {
                                        NotifyEvent(NotificationEvent.IsFinished);
                                        break;
                                    }

                                    // The measured height is written back to the well only when
                                    // ShouldDoLevelsensing is set; otherwise the well's stored
                                    // level stays unchanged.
                                    if (ApplicationController.ShouldDoLevelsensing)
                                    {
                                        _wellToMix.FluidLevelInWell = levelSensingPumpValue;
                                    }

                                    // Without a characteristic there is no height-to-volume
                                    // conversion, and MixingVolume falls back to the well's stored
                                    // volumes.
                                    if (_wellToMix.HasCharacteristic)
                                    {
                                        if (ApplicationController.ShouldDoLevelsensing)
                                        {
                                            // With level sensing enabled the converted volume
                                            // updates the well's RemainingVolume, which the second
                                            // branch of MixingVolume then reads.
                                            _wellToMix.RemainingVolume = _wellToMix.Characteristic.GetVolumeForFluidLevel(levelSensingPumpValue);
                                        }
                                        else
                                        {
                                            //Compute current volume in well to determine max mixing volume
                                            _volumeInWell = _wellToMix.Characteristic.GetVolumeForFluidLevel(
                                                levelSensingPumpValue);
                                        }
                                    }

                                    // Before mixing, the tip moves straight down at the current XY
                                    // to 500 above the tip-adjusted lower edge, the same offset
                                    // level sensing used as its lowest point.
                                    Coordinates3D destPosition = new Coordinates3D(
                                        RobotApi.GetCurrentXAxisPosition(),
                                        RobotApi.GetCurrentYAxisPosition(),
                                        _wellToMix.GetRobotLowerEdgeCoordinatesForTip(instance.LoadedTip, 500).Z);
                                    RobotApi.MoveToPosition(destPosition, RobotSpeedDef.Fast);

                                    NotifyEvent(NotificationEvent.IsExecuteOnlyMix, _wellToMix);

                                    break;
                                }
                            case MixState.MixEnum.DisposingAndFetchingTip:
                                {
                                    // After the tip exchange the step restarts from Idling with
                                    // the same well, which goes through level sensing again if the
                                    // level is still unknown.
                                    SwitchState(State.Idling);
                                    NotifyEvent(NotificationEvent.IsExecute, _wellToMix);
                                    break;
                                }
                        }

                        break;
                    }
                default:
                    {
                        // Unknown events are logged and otherwise ignored; the state is unchanged.
                        Logger.Error("Invalid notification event received! " + eventCommand.NotificationEvent);
                        break;
                    }
            }
        }

        /// <summary>
        /// Lowers the tip to the fluid surface to shed a remaining drop, then always ends in
        /// IsFinished unless an exception occurs.
        /// </summary>
        private void HandleDippingWorkflow()
        {
            // With no known fluid level there is no surface to dip into, so the step finishes
            // directly.
            if (_wellToMix.FluidLevelInWell > 0)
            {
                try
                {
                    //do not dip in the well, next transport command is also from this well
                    if (TransportCommand != null
                        && TransportCommand.NextTransportCommand is AspirateFluidTCmd
                        && (TransportCommand.NextTransportCommand as AspirateFluidTCmd).SourceWell == _wellToMix)
                    {
                        NotifyEvent(NotificationEvent.IsFinished);
                        return;
                    }

                    // Only Z is changed; X and Y stay at the current position above the well.
                    var cur = RobotApi.GetCurrentCoordinates();
                    cur.Z = _wellToMix.RobotFluidLevelFromBaseplate.toPumpCoordinate(ExecutionParamHolder.GetInstance().LoadedTip);
                    MoveToJob.MoveTo(cur);

                }
                catch (Exception e)
                {
                    // On failure the error goes to the parent, or without one the workflow
                    // disposes itself, and IsFinished is not sent.
                    if (ParentListener != null)
                    {
                        ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(e));
                    }
                    else
                    {
                        NotifyDispose();
                    }
                    return;
                }

                NotifyEvent(NotificationEvent.IsFinished);
            }
            else
            {
                NotifyEvent(NotificationEvent.IsFinished);
            }
        }

        /// <summary>
        /// Moves the tip to a cleaning height above the well, runs the viscous tip clean, then
        /// queues IsDip.
        /// </summary>
        private void HandleCleanTipWorkflow()
        {
            int zDestPos;

            // With a known level the clean height is 3500 above the fluid surface in pump
            // coordinates; without one it is the tip-adjusted upper edge.
            if (_wellToMix.FluidLevelInWell > 0)
            {
                zDestPos = _wellToMix.RobotFluidLevelFromBaseplate.toPumpCoordinate(ExecutionParamHolder.GetInstance().LoadedTip) + 3500;
            }
            else
            {
                zDestPos = _wellToMix.GetRobotUpperEdgeCoordinatesForTip(ExecutionParamHolder.GetInstance().LoadedTip).Z;
            }

            try
            {
                // Only Z changes; the tip stays at its current XY over the well.
                MoveToJob.MoveTo(new PositionXYZ(RobotApi.GetCurrentCoordinates().to2D(), zDestPos));
                RobotApi.CleanTip(Viscosity.Viscous);
            }
            catch (Exception e)
            {
                if (ParentListener != null)
                {
                    ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(e));
                    SwitchState(State.ProcessingError);
                }
                else
                {
                    SwitchState(State.ProcessingError);
                    NotifyDispose();
                }
            }

            NotifyEvent(NotificationEvent.IsDip);
        }

        /// <summary>
        /// Starts a DisposeAndFetchTipWorkflow child; its IsExecuted reply arrives in the
        /// DisposingAndFetchingTip state and restarts the step.
        /// </summary>
        private void DisposeAndFetchNewTipBeforeResumingLevelSensing()
        {
            SwitchState(MixState.DisposingAndFetchingTip);
            ChildEventQueueProcessor = new DisposeAndFetchTipWorkflow();
            ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);
            ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute);
        }

        /// <summary>
        /// Starts level sensing between two limits: the tip-adjusted upper edge and 500 above the
        /// tip-adjusted lower edge.
        /// </summary>
        private void DoLevelSensing()
        {
            ExecutionParamHolder instance = ExecutionParamHolder.GetInstance();

            var positions = new List<Coordinates3D>();
            positions.Add(_wellToMix.GetRobotUpperEdgeCoordinatesForTip(instance.LoadedTip));
            positions.Add(_wellToMix.GetRobotLowerEdgeCoordinatesForTip(instance.LoadedTip, 500));

            // The child's IsExecuted reply carries the detected Coordinates3D, handled in the
            // LevelSensing branch of the IsExecuted case.
            ChildEventQueueProcessor = new LevelSensingWorkflow();
            ChildEventQueueProcessor.Init(this,
                ApplicationController, TransportCommand, RobotApi);
            ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute, positions);
        }

        /// <summary>
        /// Mixes in place at the well, reports per-cycle timing and queues IsCleanTip; MixingVolume
        /// is read first, so it sees the values set during level sensing.
        /// </summary>
        private void MixFluid()
        {
            var vol = MixingVolume;

            var mixingCount = 1;
            var mixingWithTip = false;

            Content contentToMix;
            // An alternative well mixes with the parent content, so its viscosity comes from the
            // content of the parent well.
            if (_wellToMix.IsAlternativeWell)
            {
                contentToMix = _wellToMix.AlternativeWellParentContent;
            }
            else
            {
                contentToMix = _wellToMix.Content;
            }

            // The mixing count comes from the transport command type: aspirate and dispense
            // commands carry their own counts, a dedicated mixing command carries CountMixing.
            if (TransportCommand is AspirateFluidTCmd)
            {
                mixingCount = (TransportCommand as AspirateFluidTCmd).CountMixingAtAspiration;
            }
            else if (TransportCommand is DispenseFluidTCmd)
            {
                mixingCount = (TransportCommand as DispenseFluidTCmd).CountMixingAtDispension;
            }
            else if (TransportCommand is PerformMixingTCmd)
            {
                // A dedicated mixing command also registers its own execution event and is flagged
                // so the generic mixing count event below is not registered.
                mixingCount = (TransportCommand as PerformMixingTCmd).CountMixing;

                var executionEvent = new RobotExecutionEvent(TransportCommand);
                ApplicationController.GetCurrentProject().RegisterExecutionEvent(executionEvent);

                mixingWithTip = true;
            }
            else
            {
                ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(new Exception("Invalid transport command handed over. Type: " + TransportCommand.GetType().Name)));
            }

            try
            {
                if (!mixingWithTip)
                {
                    // For aspirate and dispense commands the mixing count is recorded in the
                    // project as a notification event.
                    var mixingCountEvent = new RobotNotificationEvent(RobotNotificationCode.AnzahlMischenAusfuehren);
                    mixingCountEvent.AdditionalData = "Mixing count: " + mixingCount + " times.";
                    ApplicationController.GetCurrentProject().RegisterExecutionEvent(mixingCountEvent);
                }

                _mixingStopwatch.Reset();
                _mixingStopwatch.Start();

                // Mixing runs at the tip-adjusted upper edge Z with the content's viscosity and
                // the volume computed by MixingVolume.
                RobotApi.Mix(mixingCount, vol, _wellToMix.GetRobotUpperEdgeCoordinatesForTip(ExecutionParamHolder.GetInstance().LoadedTip).Z, contentToMix.Viscosity);
                
                _mixingStopwatch.Stop();

                if (ParentListener != null)
                {
                    var effectiveTransportCommand = new MixingRunTimeInformationTCmd(TransportCommand.FluidTransport);
                    // Reported time is per cycle, e.g. 4000 ms for 4 cycles gives 1000 ms.
                    var transportRunTimeInformation = new TransportRunTimeInformation(effectiveTransportCommand, (int)(_mixingStopwatch.ElapsedMilliseconds / mixingCount), false, false);
                    ParentListener.NotifySyncEvent(new EventCommand(NotificationEvent.IsTransportFinishedForRunTimeEvaluation,
                        transportRunTimeInformation));
                }
            }
            catch (Exception e)
            {
                // On a mixing error tip cleaning is skipped: with a parent the error is forwarded
                // and the state becomes Finished, without one the workflow disposes itself.
                if (ParentListener != null)
                {
                    ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(e));
                }
                else
                {
                    NotifyDispose();
                    return;
                }
                SwitchState(State.Finished);
                return;
            }

            // Only a successful mix continues to tip cleaning.
            NotifyEvent(NotificationEvent.IsCleanTip);
        }

        /// <summary>
        /// Moves to the tip-adjusted upper edge of the well, where level sensing starts; the
        /// child's IsExecuted reply arrives in MovingToTargetForLevelSensing.
        /// </summary>
        private void MoveToTargetForLevelSensing()
        {
            ExecutionParamHolder instance = ExecutionParamHolder.GetInstance();
            var xyPos = _wellToMix.Position.RobotCoordinates;

            //no wells beneath with level sensing > do level sensing at upper edge
            int zMinLevelSensing = _wellToMix.GetRobotUpperEdgeCoordinatesForTip(instance.LoadedTip).Z;

            Coordinates3D parkingCoords = new Coordinates3D(xyPos,
                zMinLevelSensing);

            Coordinates3D currentPos = RobotApi.GetCurrentCoordinates();
            List<Coordinates3D> positions = new List<Coordinates3D>();

            //don't let the tip collide with anything when repositioning in XY (y)
            if (!RobotApi.AreCoordinatesEqual(xyPos, currentPos.to2D()) && RobotApi.GetCurrentCoordinates().Z < RobotApi.UpperZPosition)
                positions.Add(new Coordinates3D(currentPos.to2D(), RobotApi.UpperZPosition));

            positions.Add(parkingCoords);
            ChildEventQueueProcessor = new MoveToWorkflow();
            ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);
            ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsExecute,
                                                                  positions));
        }

        /// <summary>
        /// Volume per mixing stroke, taken as 70% of the fluid available and capped by the tip
        /// volume and the robot pump volume.
        /// </summary>
        private int MixingVolume
        {
            get
            {
                // Determine the volume to mix
                var vol = 0;
                Content contentToMix;
                ExecutionParamHolder instance = ExecutionParamHolder.GetInstance();

                //Get current volume from level sensing transport
                if (!ApplicationController.ShouldDoLevelsensing && _volumeInWell > 0)
                {
                    vol = _volumeInWell * 70 / 100;
                    // Above the tip volume the cap is 90% of the tip volume, e.g. a 200 tip gives
                    // 180.
                    if (vol > instance.LoadedTip.Volume)
                    {
                        //max mixing volume is 90% of tip volume
                        vol = instance.LoadedTip.Volume * 90 / 100;
                    }
                    var pumpVolume = ApplicationContext.Context().CompositionContainer
                        .GetExportedValue<IApplicationController>().RobotParam.PumpVolume;
                    // A pump volume of zero or less is treated as no limit.
                    if (pumpVolume > 0 && vol > pumpVolume)
                    {
                        vol = pumpVolume;
                    }
                    return vol;
                }

                if (_wellToMix.IsAlternativeWell)
                {
                    contentToMix = _wellToMix.AlternativeWellParentContent;
                }
                else
                {
                    contentToMix = _wellToMix.Content;
                }


                // With no remaining volume on the well, 70% of the total volume the content needs
                // is used instead.
                if (_wellToMix.RemainingVolume < 1)
                {
                    vol = (contentToMix.TotalNecessaryVolume) * 70 / 100;
                    if (vol > instance.LoadedTip.Volume)
                    {
                        //max mixing volume is 90% of tip volume
                        vol = instance.LoadedTip.Volume * 90 / 100;
                    }
                }
                else
                {
                    // Remaining volume is taken from the content's well and rounded up to a
                    // multiple of 1000, e.g. 2500 gives 1750, then 2000.
                    vol = (contentToMix.Well.RemainingVolume) * 70 / 100;
                    double vol2 = vol / 1000.0;
                    vol2 = Math.Ceiling(vol2);
                    vol = ((int)vol2) * 1000;
                    // Rounding up can exceed the tip volume, which is why the tip cap is applied
                    // after rounding.
                    if (vol > instance.LoadedTip.Volume)
                    {
                        //max mixing volume is 90% of tip volume
                        vol = instance.LoadedTip.Volume * 90 / 100;
                    }
                }

                var context = ApplicationContext.Context();
                var applicationController = context.CompositionContainer.GetExportedValue<IApplicationController>();
                // The pump volume cap is applied last, so it also limits any value set by the tip
                // cap.
                if (applicationController.RobotParam.PumpVolume > 0 &&
                    vol > applicationController.RobotParam.PumpVolume)
                {
                    vol = applicationController.RobotParam.PumpVolume;
                }

                return vol;
            }
        }

        /// <summary>
        /// Forwards the dispense-and-home request to the child, then marks this workflow as paused
        /// in the home position so IsResume takes the restart path.
        /// </summary>
        public override void IsDispenseAllAndMoveToHomePosition()
        {
            base.IsDispenseAllAndMoveToHomePosition();
            if (ChildEventQueueProcessor != null)
            {
                ChildEventQueueProcessor.IsDispenseAllAndMoveToHomePosition();
            }
            CurrentState = State.PausingInHomePosition;
            // Pending events are discarded, so no queued step continues after the robot has been
            // sent home.
            EventQueue.Clear();
        }

        /// <summary>
        /// Adds the mix-specific states to the base State set; their MixEnum values are the
        /// integers matched in the switch statements above.
        /// </summary>
        public class MixState : State
        {
            /// <summary>
            /// Protected, so instances exist only as the static fields below.
            /// </summary>
            protected MixState(int value, String name) : base(value, name)
            {
            }

            public static readonly MixState LevelSensing = new MixState(MixEnum.LevelSensing, "LevelSensing");
            public static readonly MixState MovingToTargetForLevelSensing = new MixState(MixEnum.MovingToTargetForLevelSensing, "MovingToTargetForLevelSensing");
            public static readonly MixState DisposingAndFetchingTip = new MixState(MixEnum.DisposingAndFetchingTip, "DisposingAndFetchingTip");

            public class MixEnum : Enum
            {
                public const int LevelSensing = 1;
                public const int MovingToTargetForLevelSensing = 2;
                public const int DisposingAndFetchingTip = 3;
            }
        }

        /// <summary>
        /// Adds the mix-specific events; only IsLevelSensing is raised in this class, from the
        /// IsExecuted branch once the move to the upper edge is complete.
        /// </summary>
        public class MixNotificationEvent : NotificationEvent
        {
            protected MixNotificationEvent(int value, String name) : base(value, name)
            {
            }

            // ReSharper disable once InconsistentNaming
            public static readonly MixNotificationEvent IsLevelSensing = new MixNotificationEvent(MixEnum.IsLevelSensing, "IsLevelSensing");
            public static readonly MixNotificationEvent IsMoveToTargetForLevelSensing = new MixNotificationEvent(MixEnum.IsMoveToTargetForLevelSensing, "IsMoveToTargetForLevelSensing");
            public static readonly MixNotificationEvent IsDisposeAndFetchBeforeLevelSensing = new MixNotificationEvent(MixEnum.IsDisposeAndFetchBeforeLevelSensing, "IsDisposeAndFetchBeforeLevelSensing");

            /// <summary>
            /// Integer values used as case labels when the event is switched on by its numeric
            /// value.
            /// </summary>
            public class MixEnum : Enum
            {
                public const int IsLevelSensing = 1;
                public const int IsMoveToTargetForLevelSensing = 2;
                public const int IsDisposeAndFetchBeforeLevelSensing = 3;
            }
        }
    }
}
