/*
 * Drops the loaded tip as a state machine fed by queued EventCommands. IsExecute picks a waste
 * box, restarts a stopwatch and posts IsMoveToTarget. IsMoveToTarget hands a coordinate list to a
 * child MoveToWorkflow. When the child reports IsExecuted, IsDisposeTip drops the tip and clears
 * the tip fields of the ExecutionParamHolder instance. IsFinished then reports the run time and
 * IsExecuted to the parent. In a continuous project run the move goes to the matching slot on a
 * tip plate on another arrestor instead of the waste box, and pause, resume and stop are passed to
 * the child while one exists.
 */
namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Draviza.Common;
    using Draviza.Common.Texts;
    using Draviza.Piro.AppController.StatusEvents;
    using Draviza.Piro.AppController.UndoManagerCommands.TransportCommandUndoableCommands;
    using Draviza.Piro.Domain;
    using Draviza.Piro.Domain.ExecutedEvents;
    using Draviza.Piro.RobotService.PathFinder;
    using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params;

    public class DisposeTipWorkflow : StateEventQueueProcessorBase
    {
        /// <summary>
        /// When true, InvokeGUIThread still executes the transport command but writes no status bar
        /// text.
        /// </summary>
        public bool ShouldSuppressStatusBarNotification { get; set; }

        /// <summary>
        /// Measures from IsExecute to IsFinished, and its milliseconds go to the parent in a
        /// TransportRunTimeInformation.
        /// </summary>
        readonly Stopwatch _runTimeStopwatch = new Stopwatch();

        public DisposeTipWorkflow()
        {
            ShouldSuppressStatusBarNotification = false;
        }

        protected override void InitLogger()
        {
            Logger = new Common.Utils.Logger(this, "DisposeTipWorkflow");
        }

        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            // Instance from GetInstance, whose LoadedTip sets the drop height and is cleared after
            // the drop.
            ExecutionParamHolder executionParamHolder = ExecutionParamHolder.GetInstance();

            switch ((int) eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsExecute:

                    // When Data holds no WasteBox, as on a restart through IsExecute after a
                    // home-position pause, the first WasteBox allocated in the project's WasteArea
                    // is used, or null if there is none.
                    if (eventCommand.Data == null || !(eventCommand.Data is WasteBox))
                    {
                        WasteBox wasteBox = ApplicationController.GetCurrentProject().FindFunctionalArea<WasteArea>()
                            .Positions.Where(p => p.Allocation is WasteBox)
                            .Select(p => p.Allocation as WasteBox).FirstOrDefault();
                        eventCommand.Data = wasteBox;
                    }

                    // Reset comes before Start so that a restarted run does not add to the time of
                    // an earlier one.
                    _runTimeStopwatch.Reset();
                    _runTimeStopwatch.Start();

                    NotifyEvent(new EventCommand(NotificationEvent.IsMoveToTarget, eventCommand.Data));
                    break;

                case NotificationEvent.Enum.IsMoveToTarget:
                    // In any state other than Idling or MovingToTarget the event is logged as
                    // invalid and dropped.
                    if (CurrentState != State.Idling && CurrentState != State.MovingToTarget)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                        break;
                    }

                    SwitchState(State.MovingToTarget);

                    try
                    {
                        // In a continuous run the tip goes back to a tip plate rather than into
                        // the waste box. The child move still ends in IsExecuted, so the drop
                        // happens there through IsDisposeTip.
                        if (ApplicationController.IsContinuousProjectRun)
                        {
                            PutTipIntoSecondTipRack();
                            return;
                        }

                        var targetCoordinates = new List<Coordinates3D>();

                        WasteBox wasteBox = eventCommand.Data as WasteBox;

                        // A lift step is added only when the head is not over the box's lower edge
                        // XY and sits below UpperZPosition.
                        if (
                            !RobotApi.AreCoordinatesEqual(wasteBox.GetRobotLowerEdgeCoordinates(0).to2D(),
                                RobotApi.GetCurrentCoordinates().to2D()))
                        {
                            if (RobotApi.GetCurrentCoordinates().Z < RobotApi.UpperZPosition)
                            {
                                // move up to the upper z position before travelling
                                targetCoordinates.Add(new Coordinates3D(RobotApi.GetCurrentCoordinates().to2D(),
                                    RobotApi.UpperZPosition));
                            }
                        }

                        // The drop height depends on the loaded tip. Both branches take X and Y
                        // from the waste box's random drop coordinate.
                        if (executionParamHolder.LoadedTip != null)
                        {
                            targetCoordinates.Add(
                                new Coordinates3D(wasteBox.GetRobotRandomDropTipCoordinate().X,
                                    wasteBox.GetRobotRandomDropTipCoordinate().Y,
                                    wasteBox.GetRobotUpperEdgeCoordinatesForTip(executionParamHolder.LoadedTip).Z));
                        }
                        else
                        {
                            // With no tip loaded, the edge height comes from
                            // GetRobotUpperEdgeCoordinates called with a fixed 50000 instead of a
                            // tip.
                            targetCoordinates.Add(
                                new Coordinates3D(wasteBox.GetRobotRandomDropTipCoordinate().X,
                                    wasteBox.GetRobotRandomDropTipCoordinate().Y,
                                    wasteBox.GetRobotUpperEdgeCoordinates(50000).Z));
                        }

                        // Only the final target is changed, set 10000 under the computed edge Z,
                        // so an edge Z of 80000 becomes 70000 while the lift step keeps
                        // UpperZPosition.
                        targetCoordinates.Last().Z = targetCoordinates.Last().Z - 10000;

                        // 1. Move to position
                        ChildEventQueueProcessor = new MoveToWorkflow();
                        // The child move reports back to this workflow; its completion arrives
                        // here as IsExecuted.
                        ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);

                        var MoveToCommand = new EventCommand(NotificationEvent.IsExecute, targetCoordinates);
                        ChildEventQueueProcessor.NotifyEvent(MoveToCommand);
                    }
                    catch (Exception exc)
                    {
                        // Any failure while planning, including one inside
                        // PutTipIntoSecondTipRack, goes through this workflow's own IsError
                        // handling.
                        NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(exc));
                    }
                    break;

                case NotificationEvent.Enum.IsExecuted:
                    // The finished child is disposed and cleared so that pause, stop and error
                    // handling no longer forward to it.
                    if (ChildEventQueueProcessor != null)
                    {
                        ChildEventQueueProcessor.NotifyDispose();
                        ChildEventQueueProcessor = null;
                    }
                    switch ((int) CurrentState)
                    {
                        // Only a completed move in MovingToTarget leads on to the drop, and an
                        // IsExecuted in any other state is logged.
                        case State.Enum.MovingToTarget:
                            NotifyEvent(
                                new EventCommand(DisposeTipNotificationEvent.IsDisposeTip));
                            break;

                        default:
                            LogInvalidStateTransition(eventCommand.NotificationEvent, State.MovingToTarget);
                            break;
                    }
                    break;

                case NotificationEvent.Enum.IsPause:
                    // Switches without a state check, then asks any running child to pause as
                    // well.
                    SwitchState(State.Pausing);

                    if (ChildEventQueueProcessor != null)
                    {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsPause));
                    }
                    break;

                case NotificationEvent.Enum.IsResume:
                    // A resume is valid only from one of the two pause states.
                    if (CurrentState != State.Pausing && CurrentState != State.PausingInHomePosition)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Pausing);
                        break;
                    }

                    SwitchState(PreviousState);

                    // After a home-position pause the child and the queued events were already
                    // discarded, so there is nothing to resume. A workflow that was idling or
                    // moving restarts from IsExecute, and any other reports finished.
                    if (PreviousState == State.PausingInHomePosition)
                    {
                        if (CurrentState == State.MovingToTarget || CurrentState == State.Idling)
                        {
                            NotifyEvent(new EventCommand(NotificationEvent.IsExecute));
                        }
                        else
                        {
                            NotifyEvent(NotificationEvent.IsFinished);
                        }
                        break;
                    }

                    // After an ordinary pause the child continues its move.
                    if (ChildEventQueueProcessor != null)
                    {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsResume));
                    }
                    break;

                case NotificationEvent.Enum.IsVirtualMode:
                    HandleVirtualMode();
                    break;

                case NotificationEvent.Enum.IsStop:
                    // With a child, the stop is passed down. Without one, the parent is told at
                    // once that the workflow has stopped.
                    SwitchState(State.Stopping);

                    if (ChildEventQueueProcessor != null)
                    {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsStop));
                    }
                    else if (ParentListener != null)
                    {
                        ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsStopped));
                    }
                    break;

                case NotificationEvent.Enum.IsStopped:
                    HandleDefaultStopWorkflow();
                    break;

                case DisposeTipNotificationEvent.DisposeTipEnum.IsDisposeTip:

                    // This is reached normally only from IsExecuted after the move to the target
                    // has finished.
                    if (CurrentState != State.MovingToTarget)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.MovingToTarget);
                        break;
                    }

                    SwitchState(DisposeTipState.DisposingTip);
                    try
                    {
                        // The execution event is registered before the physical drop, so it is
                        // recorded even if DisposeTip throws.
                        var robotExecutionEvent = new RobotExecutionEvent(TransportCommand);
                        ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotExecutionEvent);

                        RobotApi.DisposeTip();

                        // The tip is gone, so later reads of the holder see no loaded tip and no
                        // aspirated air.
                        executionParamHolder.LoadedTip = null;
                        executionParamHolder.IsAirAspirated = false;
                        SwitchState(State.Finished);
                        NotifyEvent(NotificationEvent.IsFinished);
                    }
                    catch (Exception exc)
                    {
                        // Errors here go straight to the parent instead of through IsError, and
                        // the state then becomes ProcessingError.
                        if (ParentListener != null)
                        {
                            ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, exc));
                        }
                        SwitchState(State.ProcessingError);
                    }
                    break;

                case NotificationEvent.Enum.IsError:
                    // The error payload is passed up unchanged, then any child is disposed before
                    // the state becomes ProcessingError.
                    if (ParentListener != null)
                    {
                        ParentListener.NotifyEvent(
                            new EventCommand(NotificationEvent.IsError, eventCommand.Data));
                    }

                    if (ChildEventQueueProcessor != null)
                    {
                        ChildEventQueueProcessor.NotifyDispose();
                        ChildEventQueueProcessor = null;
                    }
                    SwitchState(State.ProcessingError);
                    break;

                case NotificationEvent.Enum.IsFinished:
                    // Stopping here makes the measured time cover the run from IsExecute through
                    // the drop.
                    _runTimeStopwatch.Stop();

                    if (ParentListener != null)
                    {
                        var transportRunTimeInformation = new TransportRunTimeInformation(TransportCommand,
                            (int) _runTimeStopwatch.ElapsedMilliseconds,
                            false, false);

                        // The run time goes out through NotifySyncEvent ahead of the IsExecuted
                        // event, so the parent gets it before the completion.
                        ParentListener.NotifySyncEvent(
                            new EventCommand(NotificationEvent.IsTransportFinishedForRunTimeEvaluation,
                                transportRunTimeInformation));
                        ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsExecuted));
                    }

                    break;

                default:
                    Logger.Error("Invalid notification event received! " + eventCommand.NotificationEvent);
                    break;
            }
        }

        /// <summary>
        /// Abandons the disposal. The child is told to do the same and is disposed, the state is
        /// set to PausingInHomePosition, and the queue is emptied, so a later IsResume takes the
        /// home-position branch.
        /// </summary>
        public override void IsDispenseAllAndMoveToHomePosition()
        {
            base.IsDispenseAllAndMoveToHomePosition();

            if (ChildEventQueueProcessor != null)
            {
                ChildEventQueueProcessor.IsDispenseAllAndMoveToHomePosition();
                ChildEventQueueProcessor.Dispose();
                ChildEventQueueProcessor = null;
            }

            CurrentState = State.PausingInHomePosition;
            // Clearing the queue keeps events posted before the abort, such as IsDisposeTip, from
            // running afterwards.
            EventQueue.Clear();
        }

        protected override void InvokeGUIThread()
        {
            // The transport command is executed on every call, and only the status text depends on
            // ShouldSuppressStatusBarNotification.
            var cmd = new DisposeTipTransportCommand(ApplicationController, TransportCommand);
            cmd.Execute();

            if (ShouldSuppressStatusBarNotification)
            {
                return;
            }
            // The status text is looked up by key, with Disposing Tip... as the fallback.
            ModuleTexts texts = new ModuleTextsCache("Piro", "DisposeTipWorkflow");
            ApplicationController.NotifyStatus(StatusNotification.WriteStatus,
                 new WriteTextToStatusbarNotificationObjectArgs(texts.GetText("DisposingTip", "Disposing Tip..."), false));
        }

        /// <summary>
        /// Builds a move that returns the loaded tip to the slot with the same id on a tip plate
        /// standing on a different arrestor. The drop itself follows through IsExecuted and
        /// IsDisposeTip.
        /// </summary>
        private void PutTipIntoSecondTipRack()
        {
            var tip = PathFinder.ExecutionParamHolder.GetInstance().LoadedTip;
            Position possibleTipSlotPosition = tip.Position;

            // find a tip box on another arrestor
            Plate plate = null;
            if (possibleTipSlotPosition != null)
            {
                plate = possibleTipSlotPosition.Plate;
            }

            var tipPlates = ApplicationController.GetCurrentProject().Robot.BasePlate.Plates.Where(p => p is TipPlate).Select(p => p as TipPlate).ToList();
            // Picks the first tip plate whose arrestor display coordinate differs from that of the
            // tip's current plate.
            TipPlate selectedTipPlate = tipPlates.Where(tp => tp.ParentArrestor.DisplayCoordinate != plate.ParentArrestor.DisplayCoordinate).FirstOrDefault();
            // The slot is matched by InternalId, so the tip goes to the same slot id on the other
            // plate.
            Position pipettePosition = selectedTipPlate.Positions.Where(p => p.InternalId == possibleTipSlotPosition.InternalId).FirstOrDefault();


            Tip targetTip = pipettePosition.Allocation as Tip;

            // For example, HeightTopEdge 60000, HeadDepth 8000 and a plate offset Z of 1000 give
            // 60000 - 8000 + 1000 + 20000 = 73000.
            int heightTopPlate = targetTip.Position.Plate.PositionOffset.Z;
            int z = targetTip.HeightTopEdge - targetTip.HeadDepth + heightTopPlate + 20000;
            var robotCoordinates = new Coordinates3D(pipettePosition.RobotCoordinates, z);

            #region Execute Workflow

            List<Coordinates3D> targetCoordinates = new List<Coordinates3D>();

            // Uses the same lift rule as the waste box path: the head rises to UpperZPosition only
            // when XY differs and it is below that height.
            if (!RobotApi.AreCoordinatesEqual(pipettePosition.RobotCoordinates, RobotApi.GetCurrentCoordinates().to2D()))
            {
                if (RobotApi.GetCurrentCoordinates().Z < RobotApi.UpperZPosition)
                {
                    // move up to the upper z position before travelling
                    targetCoordinates.Add(new Coordinates3D(RobotApi.GetCurrentCoordinates().to2D(),
                        RobotApi.UpperZPosition));
                }
            }
            targetCoordinates.Add(robotCoordinates);

            ChildEventQueueProcessor = new MoveToWorkflow();
            ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand,
                RobotApi);

            var childCommand = new EventCommand(NotificationEvent.IsExecute, targetCoordinates);
            ChildEventQueueProcessor.NotifyEvent(childCommand);

            #endregion
        }

        /// <summary>
        /// Adds the IsDisposeTip event that IsExecuted posts to start the drop. Its int value is
        /// matched as a case label in HandleStateTransition.
        /// </summary>
        public class DisposeTipNotificationEvent : NotificationEvent
        {
            public class DisposeTipEnum : NotificationEvent.Enum
            {
                public const int IsDisposeTip = 1;
            }

            protected DisposeTipNotificationEvent(int value, string name) : base(value, name)
            {
            }

            public static readonly DisposeTipNotificationEvent IsDisposeTip = new DisposeTipNotificationEvent(DisposeTipEnum.IsDisposeTip, "IsDisposeTip");
        }

        /// <summary>
        /// Adds the DisposingTip state, which is entered while RobotApi.DisposeTip runs.
        /// </summary>
        public class DisposeTipState : State
        {
            public class DisposeTipEnum : State.Enum
            {
                public const int DisposingTip = 1;
                public const int TipDisposed = 2;
            }

            protected DisposeTipState(int value, string name) : base(value, name)
            {

            }
            public static readonly DisposeTipState DisposingTip = new DisposeTipState(DisposeTipEnum.DisposingTip, "DisposingTip");
            public static readonly DisposeTipState TipDisposed = new DisposeTipState(DisposeTipEnum.TipDisposed, "TipDisposed");
        }
    }
}
