/*
 * Returns the robot head to its reference position as an event-driven state machine built on
 * StateEventQueueProcessorBase. IsExecute, accepted only while Idling, starts a run-time stopwatch
 * and then does one of two things. If the stored reference position is zero, it uses the robot's
 * own reference move. Otherwise it lifts the head to the upper Z level and moves to the stored
 * reference coordinates. On success it raises IsFinished, which stops the stopwatch, sends the
 * elapsed time to the parent for run-time evaluation and then reports IsExecuted. On failure it
 * reports IsError to the parent and raises IsDispose on itself. Stop, pause and resume are passed
 * on to a child processor when one is set.
 */
using System;
using System.Diagnostics;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
  public class MoveToHomePositionWorkflow : StateEventQueueProcessorBase
  {
    /// <summary>
    /// Measures the time from an accepted IsExecute to IsFinished. It is reported to the parent as
    /// whole milliseconds cast to int.
    /// </summary>
    private readonly Stopwatch _runTimeStopwatch = new Stopwatch();

    #region Init Logger

    protected override void InitLogger()
    {
      Logger = new Logger(this, "MoveToHomePositionWorkflow");
    }

    #endregion

    #region Handle State Transitions

    protected override void HandleStateTransition(EventCommand eventCommand)
    {
      // The notification is cast to int so the switch can match the integer constants in
      // NotificationEvent.Enum.
      switch ((int)eventCommand.NotificationEvent)
      {
        case NotificationEvent.Enum.IsExecute:
          // A repeated or late IsExecute is only logged, so a move already in progress is never
          // restarted.
          if (CurrentState != State.Idling)
          {
            LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
            break;
          }

          // Setup state.
          var robotParam = ApplicationController.RobotParam;

          // Start transportRunTimeStopwatch.
          _runTimeStopwatch.Reset();
          _runTimeStopwatch.Start();

          // A zero reference position selects the robot's built-in reference move instead of a
          // coordinate move.
          if (robotParam.ReferencePosition.IsZero)
          {
            // MoveToReferencePosition has already reported the error and raised IsDispose, so
            // returning here keeps IsFinished from being raised after a failure.
            if (!MoveToReferencePosition())
              return;
          }
          else
          {
            if (RobotApi.IsTipLoaded())
            {
              try
              {
                // Raising the head at its current XY first means the move to the reference
                // coordinates starts from the upper Z level.
                MoveHeadUp();
                MoveToJob.MoveTo(new PositionXYZ(robotParam.ReferencePosition));
              }
              catch (Exception ex)
              {
                // The error goes straight to the parent and disposal is raised on this processor.
                // The return skips the IsFinished notification below.
                ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, new RobotErrorNotification(ex)));
                NotifyEvent(new EventCommand(NotificationEvent.IsDispose));
                return;
              }
            }
            else
            {
              try
              {
                MoveHeadUp();
                MoveToJob.MoveTo(new PositionXYZ(robotParam.ReferencePosition));
              }
              catch (Exception ex)
              {
                ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, new RobotErrorNotification(ex)));
                NotifyEvent(new EventCommand(NotificationEvent.IsDispose));
                return;
              }
            }
          }
          // Completion is routed through the IsFinished case, which stops the stopwatch and
          // informs the parent.
          NotifyEvent(NotificationEvent.IsFinished);
          break;

        case NotificationEvent.Enum.IsError:
          // The error payload is forwarded unchanged. The child is disposed and cleared, so later
          // stop or pause events are not sent to it.
          if (ParentListener != null)
            ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, eventCommand.Data));

          // Kill def. worker in case it is still running.
          if (ChildEventQueueProcessor != null)
          {
            ChildEventQueueProcessor.NotifyDispose();
            ChildEventQueueProcessor = null;
          }

          SwitchState(State.ProcessingError);
          break;

        case NotificationEvent.Enum.IsStop:
          SwitchState(State.Stopping);

          // With a child running, the child is asked to stop. Without one, the parent is told at
          // once that this workflow has stopped.
          if (ChildEventQueueProcessor != null)
            ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsStop);
          else
            ParentListener.NotifyEvent(NotificationEvent.IsStopped);
          break;

        case NotificationEvent.Enum.IsVirtualMode:
          HandleVirtualMode();
          break;

        case NotificationEvent.Enum.IsStopped:
          HandleDefaultStopWorkflow();
          break;

        case NotificationEvent.Enum.IsPause:
          SwitchState(State.Pausing);

          if (ChildEventQueueProcessor != null)
            ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsPause));
          break;

        case NotificationEvent.Enum.IsResume:
          if (CurrentState != State.Pausing)
          {
            LogInvalidStateTransition(eventCommand.NotificationEvent, State.Pausing);
            break;
          }
          // Resuming restores PreviousState and is accepted only while Pausing; otherwise it is
          // logged and ignored.
          SwitchState(PreviousState);

          if (ChildEventQueueProcessor != null)
            ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsResume));
          break;

        case NotificationEvent.Enum.IsFinished:
          _runTimeStopwatch.Stop();

          SwitchState(State.Finished);

          if (ParentListener != null)
          {
            // The run-time report is sent with NotifySyncEvent before IsExecuted is sent with
            // NotifyEvent, so the evaluation is requested ahead of the completion notice.
            var transportRunTimeInformation = new TransportRunTimeInformation(TransportCommand, (int)_runTimeStopwatch.ElapsedMilliseconds, false, false);
            // Evaluate actual run-time.
            ParentListener.NotifySyncEvent(new EventCommand(NotificationEvent.IsTransportFinishedForRunTimeEvaluation, transportRunTimeInformation));
            // Notify execution.
            ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsExecuted, TransportCommand));
          }
          break;

        default:
          // Any other event is only logged and leaves the state unchanged.
          Logger.Error("Invalid notification event received! " + eventCommand.NotificationEvent);
          break;
      }
    }

    /// <summary>
    /// If the current Z is below UpperZPosition, the head moves straight up at the same XY. For
    /// example, at (x, y, 100) with an upper level of 500 it goes to (x, y, 500). At or above that
    /// level nothing moves.
    /// </summary>
    private void MoveHeadUp()
    {
      // Check if TIP or SYRINGE is at lower position.
      if (RobotApi.GetCurrentCoordinates().Z < RobotApi.UpperZPosition)
      {
        // Yes -> move to upper position.
        MoveToJob.MoveTo(new PositionXYZ(RobotApi.GetCurrentCoordinates().to2D(), RobotApi.UpperZPosition));
      }
    }

    /// <summary>
    /// Returns false after reporting the exception to the parent and raising IsDispose, so the
    /// caller only needs to stop.
    /// </summary>
    private bool MoveToReferencePosition()
    {
      try
      {
        RobotApi.MoveToReference();
        return true;
      }
      catch (Exception ex)
      {
        ParentListener.NotifyEvent(new EventCommand(NotificationEvent.IsError, new RobotErrorNotification(ex)));
        NotifyEvent(new EventCommand(NotificationEvent.IsDispose));
        return false;
      }
    }

    #endregion Internal Workflow Code

    protected override void InvokeGUIThread()
    {
      // Looks up the localized wait message by key in the module's text cache and writes it to the
      // status bar.
      var texts = new ModuleTextsCache("Piro", "MoveToHomePositionWorkflow");
      var waitMsg = texts.GetText("WaitWhileRobotIsStopping", "Please wait while robot has finished the job and has reached the reference position.");
      var notificationObjectArgs = new WriteTextToStatusbarNotificationObjectArgs(waitMsg, false);
      ApplicationController.NotifyStatus(StatusNotification.WriteTextToStatusbar, notificationObjectArgs);
    }
  }
}
