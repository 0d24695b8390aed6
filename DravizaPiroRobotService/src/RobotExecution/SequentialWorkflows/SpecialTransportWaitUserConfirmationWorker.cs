/*
 * Holds a transport sequence until the operator confirms. On IsExecute or IsVirtualMode it records
 * an execution event for the transport command, switches to Pausing, optionally loops an alert
 * sound and posts a waiting-for-confirmation status. If the application's robot state is Paused
 * after that, it returns and stays paused. Otherwise it records a UserConfirmed notification,
 * switches to Finished and reports IsExecuted. A later IsResume or IsStop reports IsExecuted or
 * IsStopped to the parent, or disposes this worker when there is no parent.
 */
using System;
using System.IO;
using System.Media;
using System.Reflection;
using Draviza.Common.Utils;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.StatusEvents;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
  public class SpecialTransportWaitUserConfirmationWorker : StateEventQueueProcessorBase
  {
    #region Init Logger

    protected override void InitLogger()
    {
      Logger = new Logger(this, "SpecialTransportWaitUserConfirmationWorker");
    }

    #endregion

    #region Handle State Transitions

    protected override void HandleStateTransition(EventCommand eventCommand)
    {
      switch ((int)eventCommand.NotificationEvent)
      {
        // Virtual mode falls through and is handled exactly like a real execute.
        case NotificationEvent.Enum.IsVirtualMode:
        case NotificationEvent.Enum.IsExecute:
          Logger.Info("IsExecute received...");

          var robotExecutionEvent = new Domain.ExecutedEvents.RobotExecutionEvent(TransportCommand);
          ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotExecutionEvent);

          SwitchState(State.Pausing);

          SoundPlayer player = null;
          // The alert sound is located in a Sounds folder beside the executing assembly.
          var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

          try
          {
            player = new SoundPlayer(path + "\\Sounds\\Alert_1.wav");
            if (ApplicationController.IsContinuousWarningSoundEnabled)
              player.PlayLooping();

            ApplicationController.NotifyStatus(StatusNotification.WaitingForManualConfiramation);

            // Returning from inside the try still runs the finally block, so the alert sound is
            // stopped and released before the worker is left in Pausing.
            if (ApplicationController.RobotState == RobotState.Paused) return;
          }
          finally
          {
            if (player != null)
            {
              // Stop and Dispose each have their own try, so a failure in one does not skip the
              // other, and neither exception leaves this handler.
              try
              {
                player.Stop();
              }
              catch (Exception)
              { }
              try
              {
                player.Dispose();
              }
              catch (Exception)
              { }
            }
          }

          var robotNotificationEvent = new Domain.ExecutedEvents.RobotNotificationEvent(Domain.ExecutedEvents.RobotNotificationCode.UserConfirmed);
          robotNotificationEvent.OptionalDataString = "UserConfirmed";
          ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotNotificationEvent);

          SwitchState(State.Finished);

          // Without a parent there is no one to notify, so the worker disposes itself instead.
          if (ParentListener != null)
            ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
          else
            NotifyDispose();
          break;

        case NotificationEvent.Enum.IsResume:
          Logger.Info("IsResume received, continue...");

          // Resuming reports completion directly and does not register a UserConfirmed event.
          if (ParentListener != null)
            ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
          else
            NotifyDispose();
          break;

        case NotificationEvent.Enum.IsStop:
          Logger.Info("IsStop received...");

          if (ParentListener != null)
            ParentListener.NotifyEvent(NotificationEvent.IsStopped);
          else
            NotifyDispose();
          break;
      }
    }

    #endregion
  }
}
