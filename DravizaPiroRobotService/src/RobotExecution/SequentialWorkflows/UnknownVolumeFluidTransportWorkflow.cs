/*
 * Moves liquid from a source well to a target well when the amount in the source is not known
 * beforehand. It first runs a level-sensing child workflow between the well's upper and lower
 * edge. The detected height becomes a remaining volume, a bounded extra amount is added, and the
 * sum is capped at the target well's capacity. Alternating aspiration and dispense child workflows
 * then move that total in tip-sized portions, each posting IsExecuted back here, until nothing is
 * left and the parent gets IsExecuted. Pause, resume, stop, a dispense-all move to home and a
 * shortage during sensing all run through the same state machine, which relies on the outstanding
 * total, the in-flight portion and the pump flags surviving across these interruptions.
 */
using System;
using System.Collections.Generic;
using Draviza.Common.Utils;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.PathFinder.Exceptions;
using Draviza.Piro.AppController.StatusEvents;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Holds at most one child workflow at a time in ChildEventQueueProcessor. Each step creates
    /// the child, initialises it with this instance as parent and starts it, and the child's
    /// IsExecuted, IsError or IsStopped comes back into HandleStateTransition.
    /// </summary>
    internal class UnknownVolumeFluidTransportWorkflow : StateEventQueueProcessorBase
    {

        #region UnknownVolumeFluidTransportState

        /// <summary>
        /// Adds this workflow's own states to the base State set; the handlers below compare them
        /// against CurrentState and PreviousState.
        /// </summary>
        public class UnknownVolumeFluidTransportState : State
        {
            protected UnknownVolumeFluidTransportState(int value, string name)
                : base(value, name)
            {
            }

            /// <summary>
            /// These values share switch statements with base State.Enum values, so they must stay
            /// distinct from the base values used there, since C# rejects duplicate case labels.
            /// </summary>
            public class UnknownVolumeFluidTransportEnum : Enum
            {
                public const int LevelSensing = 1;
                public const int LevelSensingExecuted = 2;
                public const int Aspirating = 3;
                public const int AspiratingExecuted = 4;
                public const int DispensingExecuted = 5;
                public const int DisposingAndFetchingTip = 6;
            }

            public static readonly UnknownVolumeFluidTransportState LevelSensing = new UnknownVolumeFluidTransportState(UnknownVolumeFluidTransportEnum.LevelSensing, "LevelSensing");
            public static readonly UnknownVolumeFluidTransportState LevelSensingExecuted = new UnknownVolumeFluidTransportState(UnknownVolumeFluidTransportEnum.LevelSensingExecuted, "LevelSensingExecuted");
            public static readonly UnknownVolumeFluidTransportState Aspirating = new UnknownVolumeFluidTransportState(UnknownVolumeFluidTransportEnum.Aspirating, "Aspirating");
            public static readonly UnknownVolumeFluidTransportState AspiratingExecuted = new UnknownVolumeFluidTransportState(UnknownVolumeFluidTransportEnum.AspiratingExecuted, "AspiratingExecuted");
            public static readonly UnknownVolumeFluidTransportState DispensingExecuted = new UnknownVolumeFluidTransportState(UnknownVolumeFluidTransportEnum.DispensingExecuted, "DispensingExecuted");
            public static readonly UnknownVolumeFluidTransportState DisposingAndFetchingTip = new UnknownVolumeFluidTransportState(UnknownVolumeFluidTransportEnum.DisposingAndFetchingTip, "DisposingAndFetchingTip");
        }

        #endregion

        #region UnknownVolumeFluidTransportNotificationEvent

        /// <summary>
        /// Step events the workflow posts to itself to move from one phase to the next.
        /// </summary>
        public class UnknownVolumeFluidTransportNotificationEvent : NotificationEvent
        {
            protected UnknownVolumeFluidTransportNotificationEvent(int value, string name)
                : base(value, name)
            {
            }

            /// <summary>
            /// Used as case labels next to base NotificationEvent.Enum values in
            /// HandleStateTransition, so the same rule about distinct values applies.
            /// </summary>
            public class UnknownVolumeFluidTransportEnum : Enum
            {
                public const int IsLevelSensing = 1;
                public const int IsAspirate = 2;
                public const int IsDispense = 3;
                public const int IsDisposeAndFetchTip = 4;
            }

            public static readonly UnknownVolumeFluidTransportNotificationEvent IsLevelSensing = new UnknownVolumeFluidTransportNotificationEvent(UnknownVolumeFluidTransportEnum.IsLevelSensing, "IsLevelSensing");
            public static readonly UnknownVolumeFluidTransportNotificationEvent IsAspirate = new UnknownVolumeFluidTransportNotificationEvent(UnknownVolumeFluidTransportEnum.IsAspirate, "IsAspirate");
            public static readonly UnknownVolumeFluidTransportNotificationEvent IsDispense = new UnknownVolumeFluidTransportNotificationEvent(UnknownVolumeFluidTransportEnum.IsDispense, "IsDispense");
            public static readonly UnknownVolumeFluidTransportNotificationEvent IsDisposeAndFetchTip = new UnknownVolumeFluidTransportNotificationEvent(UnknownVolumeFluidTransportEnum.IsDisposeAndFetchTip, "IsDisposeAndFetchTip");
        }

        #endregion

        /// <summary>
        /// Fraction of the sensed volume added on top, clamped by the two bounds below in
        /// GetAdditionalVolume.
        /// </summary>
        private const double PERCENTAGE_OF_ADDITIONAL_VOLUME = 0.08; // 8%
        private const int ADDITIONAL_VOLUME_MINIMUM = 5000;  // 5uL
        private const int ADDITIONAL_VOLUME_MAXIMUM = 40000; // 40uL
        /// <summary>
        /// Size of the portion currently drawn or being delivered; the dispense step uses it, and a
        /// dispense-all move adds it back to the outstanding total when it was not delivered.
        /// </summary>
        private int _volumeToDispense;
        private bool _isDispensed;
        private bool _isAspirated;
        /// <summary>
        /// Volume still to be drawn from the source; set once from the level-sensing result and
        /// lowered by each portion, where zero means the transport is finished.
        /// </summary>
        private int _overallTransportVolume;
        /// <summary>
        /// Cleared on IsExecute and set once level sensing has a result, so a later tip exchange
        /// goes straight to aspiration instead of sensing again.
        /// </summary>
        private bool _isLevelSensingAlreadyDone;
        /// <summary>
        /// Shared holder that supplies the currently loaded tip.
        /// </summary>
        readonly ExecutionParamHolder _executionParamHolder = ExecutionParamHolder.GetInstance();

        protected override void InitLogger()
        {
            Logger = new Logger(this, "UnknownVolumeFluidTransportWorkflow");
        }

        /// <summary>
        /// Only the two pump-status events change anything here; every other event passes through
        /// without effect.
        /// </summary>
        protected override void HandleSyncEvent(EventCommand eventCommand)
        {
            switch (eventCommand.NotificationEvent.Value)
            {
                // These flags track what the pump last did and are set in opposite pairs, or both
                // cleared when a new portion starts.
                // The stop, pause and resume logic read them to tell whether the tip currently
                // holds liquid.
                case NotificationEvent.Enum.IsDispensation:
                    _isDispensed = true;
                    _isAspirated = false;
                    break;
                case NotificationEvent.Enum.IsAspiration:
                    _isAspirated = true;
                    _isDispensed = false;
                    break;
            }
        }

        /// <summary>
        /// Dispatches every event by its value; most step events first check CurrentState and only
        /// log, leaving the state unchanged, when it is not the expected one.
        /// </summary>
        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            // Null when TransportCommand is another command type; the branches that read the
            // source or target well need it to be this type.
            var transportCommandUnknownVolume = TransportCommand as PerformUnknownVolumeFluidTransportTCmd;

            // Read on every event rather than stored, so each step uses the tip the holder names
            // at that moment, such as after a tip exchange.
            var tip = _executionParamHolder.LoadedTip;

            switch (eventCommand.NotificationEvent.Value)
            {
                case NotificationEvent.Enum.IsVirtualMode:
                    HandleVirtualMode();
                    break;
                case NotificationEvent.Enum.IsExecute:
                    if (CurrentState != State.Idling)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                        break;
                    }

                    // A fresh run always senses the level again, even if an earlier run already
                    // did so.
                    _isLevelSensingAlreadyDone = false;
                    SwitchState(State.Executing);

                    // The step is posted to this instance's own event queue and runs after this
                    // handler returns, not inside it.
                    NotifyEvent(new EventCommand((NotificationEvent)UnknownVolumeFluidTransportNotificationEvent.IsLevelSensing));
                    break;
                case UnknownVolumeFluidTransportNotificationEvent.UnknownVolumeFluidTransportEnum.IsLevelSensing:
                    if (CurrentState != State.Executing)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Executing);
                        break;
                    }

                    //start level sensing
                    SwitchState(UnknownVolumeFluidTransportState.LevelSensing);

                    // The child probes along this path from top to bottom; the height where it
                    // finds liquid comes back as the data of its IsExecuted.
                    var coordinates = new List<Coordinates3D>
                        {
                            transportCommandUnknownVolume.SourceWell.GetRobotUpperEdgeCoordinatesForTip(tip), //first position is the top coordinates of the aspiration well
                            transportCommandUnknownVolume.SourceWell.GetRobotLowerEdgeCoordinatesForTip(tip) //second position is the lowest position of a tip in the aspiration well
                        };

                    ChildEventQueueProcessor = new LevelSensingWorkflow();
                    ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);

                    ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute, coordinates);

                    break;
                case UnknownVolumeFluidTransportNotificationEvent.UnknownVolumeFluidTransportEnum.IsAspirate:
                    // Three entry states are allowed: LevelSensingExecuted for the first portion,
                    // Aspirating for each later portion (the IsExecuted handler sets it before
                    // posting IsAspirate), and Executing after a tip exchange when level sensing
                    // was already done.
                    if (CurrentState != UnknownVolumeFluidTransportState.LevelSensingExecuted
                        && CurrentState != UnknownVolumeFluidTransportState.Aspirating
                        && CurrentState != State.Executing)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, UnknownVolumeFluidTransportState.LevelSensingExecuted);
                        break;
                    }

                    SwitchState(UnknownVolumeFluidTransportState.Aspirating);

                    // With nothing left the transport ends here, and the state stays Aspirating.
                    if (_overallTransportVolume > 0)
                    {
                        var aspirateFluidTCmd = new AspirateFluidTCmd(transportCommandUnknownVolume.FluidTransport)
                        {
                            SourceContent = transportCommandUnknownVolume.SourceWell.Content,
                            SourceWell = transportCommandUnknownVolume.SourceWell,
                            Viscosity = transportCommandUnknownVolume.SourceWell.Content.Viscosity
                        };

                        // Each portion is the smaller of the outstanding total and the tip volume.
                        // With 108000 outstanding and a tip of 50000, the portions are 50000,
                        // 50000 and 8000; the total then reaches 0 and the next IsAspirate reports
                        // completion.
                        if (_overallTransportVolume > tip.Volume)
                        {
                            aspirateFluidTCmd.WorkingVolume = tip.Volume;
                            aspirateFluidTCmd.HumanPresentedVolume = tip.Volume;
                            _overallTransportVolume -= tip.Volume;
                        }
                        else
                        {
                            aspirateFluidTCmd.WorkingVolume = _overallTransportVolume;
                            aspirateFluidTCmd.HumanPresentedVolume = _overallTransportVolume;
                            _overallTransportVolume = 0;
                        }

                        // The flags are cleared so that, until the pump reports, the stop and
                        // resume logic sees the portion as neither drawn nor delivered.
                        _volumeToDispense = aspirateFluidTCmd.WorkingVolume;
                        _isAspirated = false;
                        _isDispensed = false;

                        var aspirationWorkflowData = new AspirationWorkflowData(0, 0);
                        ChildEventQueueProcessor = new AspirationWorkflow();
                        ChildEventQueueProcessor.Init(this, ApplicationController, aspirateFluidTCmd, RobotApi);
                        // The child reports back with IsExecuted, which the Aspirating case below
                        // turns into the dispense step.
                        ChildEventQueueProcessor.NotifyEvent(AspirationWorkflow.AspirateNotificationEvent.IsAspirateWithoutRemainingVolumeCheck, aspirationWorkflowData);
                    }
                    else
                    {
                        ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsExecuted));
                    }
                    break;
                case UnknownVolumeFluidTransportNotificationEvent.UnknownVolumeFluidTransportEnum.IsDispense:
                    // A dispense is only started right after an aspiration step has finished.
                    if (CurrentState != UnknownVolumeFluidTransportState.AspiratingExecuted)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, UnknownVolumeFluidTransportState.AspiratingExecuted);
                        break;
                    }

                    SwitchState(State.Dispensing);

                    // Volume is the portion just drawn, so each dispense delivers exactly what the
                    // last aspiration took.
                    var dispenseFluidTCmd = new DispenseFluidTCmd(transportCommandUnknownVolume.FluidTransport)
                    {
                        SourceContent = transportCommandUnknownVolume.SourceWell.Content,
                        TargetContent = transportCommandUnknownVolume.TargetWell.Content,
                        SourceWell = transportCommandUnknownVolume.SourceWell,
                        TargetWell = transportCommandUnknownVolume.TargetWell,
                        Viscosity = transportCommandUnknownVolume.SourceWell.Content.Viscosity,
                        Volume = _volumeToDispense,

                    };

                    ChildEventQueueProcessor = new DispenseWorkflow();
                    ChildEventQueueProcessor.Init(this, ApplicationController, dispenseFluidTCmd, RobotApi);
                    ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute);
                    break;

                case NotificationEvent.Enum.IsExecuted:
                    // The child that just finished is disposed first; the current state, not the
                    // event, tells which child it was.
                    DisposeChildProcessor();

                    switch (CurrentState.Value)
                    {
                        // After a dispense the loop returns to aspiration, which either draws the
                        // next portion or ends the transport.
                        case State.Enum.Dispensing:
                            SwitchState(UnknownVolumeFluidTransportState.Aspirating);
                            NotifyEvent(new EventCommand((NotificationEvent)UnknownVolumeFluidTransportNotificationEvent.IsAspirate));
                            break;
                        case UnknownVolumeFluidTransportState.UnknownVolumeFluidTransportEnum.DisposingAndFetchingTip:

                            // Executing is one of the states IsAspirate accepts and the one
                            // IsLevelSensing requires.
                            SwitchState(State.Executing);
                            if (!_isLevelSensingAlreadyDone)
                            {
                                NotifyEvent(UnknownVolumeFluidTransportNotificationEvent.IsLevelSensing);
                            }
                            else
                            {
                                NotifyEvent(new EventCommand((NotificationEvent)UnknownVolumeFluidTransportNotificationEvent.IsAspirate));
                            }

                            break;

                        case UnknownVolumeFluidTransportState.UnknownVolumeFluidTransportEnum.LevelSensing:

                            SwitchState(UnknownVolumeFluidTransportState.LevelSensingExecuted);

                            // The child must send a Coordinates3D as data here; any other payload
                            // makes the cast give null and the next line throw.
                            var aspirationLowestPoint = eventCommand.Data as Coordinates3D;
                            var pipetteLowerEdgeZWhenAspirationStarted = aspirationLowestPoint.Z;
                            var pipetteTipEndZWhenAspirationStarted = pipetteLowerEdgeZWhenAspirationStarted.toTipEndCoordinate(tip);
                            // The fluid height is the tip-end Z at detection minus the Z of the
                            // well's lower edge. A tip end at 25 over a lower edge at 5 gives a
                            // height of 20, which the well's characteristic converts to a volume.
                            var aspirationDeepInWell = pipetteTipEndZWhenAspirationStarted - transportCommandUnknownVolume.SourceWell.GetRobotLowerEdgeCoordinates().Z;
                            var remainingVolumeInTubeOrWell = transportCommandUnknownVolume.SourceWell.Characteristic.GetVolumeForFluidLevel(aspirationDeepInWell);

                            // The measured values are stored on the well itself, where later code
                            // reading the well can see them.
                            transportCommandUnknownVolume.SourceWell.RemainingVolume = remainingVolumeInTubeOrWell;
                            transportCommandUnknownVolume.SourceWell.FluidLevelInWell = aspirationDeepInWell;

                            _overallTransportVolume = GetOverallTransportVolume(remainingVolumeInTubeOrWell);

                            _isLevelSensingAlreadyDone = true;
                            NotifyEvent(new EventCommand((NotificationEvent)UnknownVolumeFluidTransportNotificationEvent.IsAspirate));
                            break;

                        case UnknownVolumeFluidTransportState.UnknownVolumeFluidTransportEnum.Aspirating:
                            SwitchState(UnknownVolumeFluidTransportState.AspiratingExecuted);
                            NotifyEvent(new EventCommand((NotificationEvent)UnknownVolumeFluidTransportNotificationEvent.IsDispense));
                            break;

                        default:
                            Logger.Error("IsExecuted event received, but we are in an incorrect state. Current state: " + CurrentState);
                            Logger.Error("Valid states are: UnknownVolumeFluidTransportState.UnknownVolumeFluidTransportEnum.LevelSensingExecuted");
                            break;

                    }
                    break;

                // Accepted in any state, and a running child is paused too; IsResume later
                // restores the state from before the pause through PreviousState.
                case NotificationEvent.Enum.IsPause:

                    SwitchState(State.Pausing);
                    if (ChildEventQueueProcessor != null)
                    {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsPause));
                    }

                    break;

                case NotificationEvent.Enum.IsResume:
                    if (CurrentState != State.Pausing && CurrentState != State.PausingInHomePosition)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Pausing);
                        break;
                    }

                    // Reached after IsDispenseAllAndMoveToHomePosition, where PreviousState still
                    // names the interrupted state.
                    if (CurrentState == State.PausingInHomePosition)
                    {
                        if (PreviousState != UnknownVolumeFluidTransportState.DisposingAndFetchingTip)
                        {
                            // If all volume has been drawn and the last portion delivered, the
                            // work is done. Otherwise a tip exchange follows, after which sensing
                            // or aspiration continues with the outstanding total.
                            if (_overallTransportVolume == 0 && _isDispensed)
                            {
                                ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsExecuted));
                            }
                            else
                            {
                                // The IsDisposeAndFetchTip handler checks no state; its completion
                                // is handled in the DisposingAndFetchingTip case, which resumes
                                // with sensing or aspiration.
                                SwitchState(State.Idling);
                                NotifyEvent((NotificationEvent)UnknownVolumeFluidTransportNotificationEvent.IsDisposeAndFetchTip);
                            }
                            break;
                        }
                    }
                    else if (CurrentState == State.Pausing)
                    {
                        //in this case the level sensing was aborted during its execution, not the unknown volume transport itself
                        //so we should repeat the level sensing again
                        if (PreviousState == UnknownVolumeFluidTransportState.LevelSensing && ChildEventQueueProcessor == null)
                        {
                            // Idling is set first because IsExecute only runs from Idling; the
                            // restart also clears the level-sensing flag.
                            SwitchState(State.Idling);
                            NotifyEvent(NotificationEvent.IsExecute);
                            break;
                        }
                    }

                    // Every other case returns to the interrupted state. This includes a tip
                    // exchange interrupted by a dispense-all move, whose child was kept alive for
                    // this resume.
                    SwitchState(PreviousState);
                    if (ChildEventQueueProcessor != null)
                    {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsResume));
                    }
                    break;

                case NotificationEvent.Enum.IsStop:
                    // With a running child, the stop finishes when that child answers with
                    // IsStopped; without one, the parent is told at once.
                    SwitchState(State.Stopping);
                    if (ChildEventQueueProcessor != null)
                    {
                        //Handled in the response event, IsStopped
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsStop));
                    }
                    else if (ParentListener != null)
                    {
                        ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsStopped));
                    }
                    break;
                case NotificationEvent.Enum.IsStopped:
                    // Liquid is taken to be in the tip when the state before the stop was an
                    // aspiration the pump has finished, or a dispense it has not finished. In both
                    // cases the liquid goes back into the source well before the usual stop
                    // handling.
                    if ((PreviousState == UnknownVolumeFluidTransportState.Aspirating && _isAspirated) ||
                        (PreviousState == State.Dispensing && !_isDispensed))
                    {
                        var sourceWell = transportCommandUnknownVolume.SourceWell;
                        DispenseFluidBackIntoSourceWell(sourceWell);
                    }
                    HandleDefaultStopWorkflow();
                    break;
                case NotificationEvent.Enum.IsError:
                    // Only a shortage found during level sensing gets special handling; every
                    // other error goes to the parent.
                    if (CurrentState == UnknownVolumeFluidTransportState.LevelSensing
                        && eventCommand.Data is RobotErrorNotification
                        && (eventCommand.Data as RobotErrorNotification).Exception is NotEnoughFluidLeftException)
                    {
                        //this error can appear optionally

                        if (ApplicationController.GetCurrentProject().ShouldSkipMissingSamples)
                        {
                            // With skipping enabled, the shortage is recorded and the transport is
                            // reported as finished without moving any fluid.
                            var skippingAspiration = new RobotNotificationSkipAspirationEvent(RobotNotificationCode.SKIPPING_ASPIRATION, transportCommandUnknownVolume.SourceWell);
                            ApplicationController.GetCurrentProject().RegisterExecutionEvent(skippingAspiration);

                            PlaySound("SkippingMissingSample");

                            if (ParentListener != null)
                                ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
                        }
                        else
                        {
                            DisposeChildProcessor();

                            // The child is disposed before the user is asked, so no child stays
                            // active during the warning or the pause.
                            HandleNotEnoughFluidWorkflow();
                        }
                    }
                    else
                    {
                        // The error data is passed on unchanged; this workflow then drops its
                        // child and waits in ProcessingError.
                        if (ParentListener != null)
                            ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, eventCommand.Data));
                        DisposeChildProcessor();
                        SwitchState(State.ProcessingError);
                    }
                    break;
                case UnknownVolumeFluidTransportNotificationEvent.UnknownVolumeFluidTransportEnum.IsDisposeAndFetchTip:
                    // Runs from any state; its IsExecuted is handled in the
                    // DisposingAndFetchingTip case.
                    SwitchState(UnknownVolumeFluidTransportState.DisposingAndFetchingTip);
                    ChildEventQueueProcessor = new DisposeAndFetchTipWorkflow();
                    ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);
                    ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute);
                    break;
                default:
                    Logger.Error("Invalid notification event received! " + eventCommand.NotificationEvent);
                    break;
            }
        }

        #region HelperMethods

        /// <summary>
        /// Example: a sensed 100000 gets 8000 added, for 108000. If the target well holds only
        /// 100000, the result is 100000 and an event records that the extra was reduced. A capacity
        /// below the sensed volume caps the total below that volume too.
        /// </summary>
        private int GetOverallTransportVolume(int remainingVolume)
        {
            int overallTransportVolume = remainingVolume + GetAdditionalVolume(remainingVolume);

            var unknownVolumeFluidTransportTCmd = TransportCommand as PerformUnknownVolumeFluidTransportTCmd;
            // Without the unknown-volume command, no cap is applied.
            bool transportVolumeTooBig = unknownVolumeFluidTransportTCmd != null && overallTransportVolume > unknownVolumeFluidTransportTCmd.TargetWell.TotalCapacity;
            if (transportVolumeTooBig)
            {
                overallTransportVolume = unknownVolumeFluidTransportTCmd.TargetWell.TotalCapacity;

                var additionalVolumeReducedEvent = new RobotNotificationEvent(RobotNotificationCode.ADDITIONAL_VOLUME_REDUCED);
                ApplicationController.GetCurrentProject().RegisterExecutionEvent(additionalVolumeReducedEvent);
            }

            return overallTransportVolume;
        }

        /// <summary>
        /// Interrupts the transport and leaves it in PausingInHomePosition, from where IsResume
        /// either finishes or continues after a tip exchange.
        /// </summary>
        public override void IsDispenseAllAndMoveToHomePosition()
        {
            base.IsDispenseAllAndMoveToHomePosition();
            // Pending self-posted steps are dropped so none of them runs while the robot is
            // parked.
            EventQueue.Clear();

            if (ChildEventQueueProcessor != null)
            {
                ChildEventQueueProcessor.IsDispenseAllAndMoveToHomePosition();

                // A tip-exchange child is kept so IsResume can resume it; any other child is
                // disposed.
                if (ChildEventQueueProcessor is DisposeAndFetchTipWorkflow == false)
                {
                    ChildEventQueueProcessor.Dispose();
                    ChildEventQueueProcessor = null;
                }
            }

            // The portion was started but not yet delivered, so it is returned to the outstanding
            // total. This lets it be drawn again after the tip exchange that follows a resume.
            if (!_isDispensed)
            {
                // With 8000 outstanding and an undelivered portion of 50000, the total becomes
                // 58000 and the portion 0.
                _overallTransportVolume = _overallTransportVolume + _volumeToDispense;
                _volumeToDispense = 0;
            }

            // The state is set directly, not through SwitchState. The
            // IsResume handler relies on PreviousState still naming
            // the state that was interrupted.
            CurrentState = State.PausingInHomePosition;
        }

        /// <summary>
        /// The extra is 8 percent truncated to an integer, then clamped to 5000..40000. For
        /// example, 100000 gives 8000; 20000 gives 1600, raised to 5000; 1000000 gives 80000,
        /// lowered to 40000; and 0 still gives 5000.
        /// </summary>
        private int GetAdditionalVolume(int remainingVolume)
        {
            int additionalVolume = (int)(remainingVolume * PERCENTAGE_OF_ADDITIONAL_VOLUME);

            //correct additional volume if below minimum or above maximum
            if (additionalVolume < ADDITIONAL_VOLUME_MINIMUM)
            {
                additionalVolume = ADDITIONAL_VOLUME_MINIMUM;
            }
            else if (additionalVolume > ADDITIONAL_VOLUME_MAXIMUM)
            {
                additionalVolume = ADDITIONAL_VOLUME_MAXIMUM;
            }

            return additionalVolume;
        }

        /// <summary>
        /// Runs the job inline and returns after its Execute; the sourceWell argument, not the
        /// command's well, is the target.
        /// </summary>
        private void DispenseFluidBackIntoSourceWell(Well sourceWell)
        {
            var transportCommandUnknownVolume = TransportCommand as PerformUnknownVolumeFluidTransportTCmd;

            if (transportCommandUnknownVolume != null)
            {
                var dispenseAllFluidIntoWellJob = new DispenseAllFluidIntoWellJob(sourceWell);
                dispenseAllFluidIntoWellJob.Init(ApplicationController, RobotApi);
                dispenseAllFluidIntoWellJob.Execute();
            }
            else
            {
                // Only the type check on TransportCommand decides this branch; the job itself does
                // not use the command.
                throw new NullReferenceException("transportCommandUnknownVolume must not be null.");
            }
        }

        /// <summary>
        /// Records the source as empty, asks the user through a status notification, then either
        /// parks the robot for a full pause or ends this transport.
        /// </summary>
        private void HandleNotEnoughFluidWorkflow()
        {
            var transportCommandUnknownVolume = TransportCommand as PerformUnknownVolumeFluidTransportTCmd;

            transportCommandUnknownVolume.SourceWell.RemainingVolume = 0;
            transportCommandUnknownVolume.SourceWell.FluidLevelInWell = 0;

            var robotErrorEventArgs = new RobotExecutionError(RobotExecutionToken.NOT_ENOUGH_FLUID_FOR_TRANSPORT, null);
            ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotErrorEventArgs);


            var notEnoughFluidShowWarningStatusNotificationArgs = new NotEnoughFluidShowWarningStatusNotificationArgs();
            notEnoughFluidShowWarningStatusNotificationArgs.Well = transportCommandUnknownVolume.SourceWell;
            // UserDecision is read right after this call, so it has to be set on the args by the
            // time NotifyStatus returns.
            ApplicationController.NotifyStatus(StatusNotification.SHOW_NOT_ENOUGH_FLUID_WARNING, notEnoughFluidShowWarningStatusNotificationArgs);

            if (notEnoughFluidShowWarningStatusNotificationArgs.UserDecision == NotEnoughFluidShowWarningStatusNotificationArgs.UserInput.Pause)
            {
                var notificationEvent = new RobotNotificationEvent(RobotNotificationCode.NO_ENOUGH_FLUID_FOR_TRANSPORT_PAUSING);
                ApplicationController.GetCurrentProject().RegisterExecutionEvent(notificationEvent);

                try
                {
                    // Lifts to the upper Z limit at the current X and Y.
                    var homePositionCoordinates = new Coordinates3D(RobotApi.GetCurrentCoordinates().to2D(), RobotApi.UpperZPosition);
                    MoveToJob.MoveTo(homePositionCoordinates);
                }
                catch (Exception exc)
                {
                    // A failed move is reported as an error, and PAUSE_FULL is not sent.
                    SwitchState(State.ProcessingError);
                    if (ParentListener != null)
                        ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, exc));
                    return;
                }
                // No event goes to the parent here, and the workflow stays in its current state
                // while paused.
                ApplicationController.NotifyStatus(StatusNotification.PAUSE_FULL);
            }
            else
            {
                var notificationEvent = new RobotNotificationEvent(RobotNotificationCode.NO_ENOUGH_FLUID_FOR_TRANSPORT_ABORTING);
                ApplicationController.GetCurrentProject().RegisterExecutionEvent(notificationEvent);

                // Reporting IsExecuted ends this transport without any fluid having been moved.
                if (ParentListener != null)
                    ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
            }
        }

        private void PlaySound(string soundName)
        {
            // Invoking the calling thread's own dispatcher runs the call at once on this thread, so
            // it is called directly (Mono's dispatcher does not return from such an Invoke).
            ApplicationController.PlaySound(soundName);
        }

        #endregion
    }
}
