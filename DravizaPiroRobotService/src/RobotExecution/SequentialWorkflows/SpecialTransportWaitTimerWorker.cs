/*
 * Implements a timed pause inside a sequential workflow. On IsExecute or IsCancel while Idling, it
 * subscribes to application status events and robot connection changes, records an execution
 * event, and posts IsInitTimer. IsInitTimer reads the wait duration from the
 * SpecialCommandWaitTCmd and broadcasts a StartTimer status tagged with this instance's
 * _notifierId. IsWaitUntilTimeElapsed then marks the robot as paused and waiting. The wait ends
 * when a matching TimerElapsed notification arrives or when a ButtonStatus notification triggers
 * IsResume. Both paths set the robot back to Idling and report IsExecuted to the parent.
 * DisposeTimer drops the subscriptions and broadcasts a DisposeTimer status.
 */
using System;
using Draviza.Common.Texts;
using Draviza.Common.Utils;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Services.AdvancedEventMessagesToCsvService;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.ExecutedEvents;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
	public class SpecialTransportWaitTimerWorker : StateEventQueueProcessorBase
	{
        #region STATES & EVENTS

        /// <summary>
        /// Adds the three timer phases to the base states. Each instance pairs a value from
        /// SpecialTransportWaitTimerEnum with a display name.
        /// </summary>
        public class SpecialTransportWaitTimerState : State
		{
            protected SpecialTransportWaitTimerState(int value, string name) : base(value, name) { }

			public class SpecialTransportWaitTimerEnum : State.Enum
			{
				public const int InitiatingTimer = 1;
				public const int WaitingUntilTimeElapsed = 2;
				public const int WaitingUntilUserResumes = 3;
            };
			
			public static readonly SpecialTransportWaitTimerState InitiatingTimer = new SpecialTransportWaitTimerState(SpecialTransportWaitTimerEnum.InitiatingTimer, "InitiatingTimer");
			public static readonly SpecialTransportWaitTimerState WaitingUntilTimeElapsed = new SpecialTransportWaitTimerState(SpecialTransportWaitTimerEnum.WaitingUntilTimeElapsed, "WaitingUntilTimeElapsed");
			public static readonly SpecialTransportWaitTimerState WaitingUntilUserResumes = new SpecialTransportWaitTimerState(SpecialTransportWaitTimerEnum.WaitingUntilUserResumes, "WaitingUntilUserResumes");
		}


		/// <summary>
		/// HandleStateTransition switches on these integer values together with the base event
		/// values. Each value must therefore differ from every base value used as a case there,
		/// since a duplicate case label would not compile.
		/// </summary>
		public class SpecialTransportWaitTimerNotificationEvent : NotificationEvent
		{
            protected SpecialTransportWaitTimerNotificationEvent(int value, string name) : base(value, name) { }

			public class SpecialTransportWaitTimerEnum : NotificationEvent.Enum 
			{
				public const int IsInitTimer = 1;
				public const int IsWaitUntilTimeElapsed = 2;
		        public const int IsWaitUntilUserResumes = 3;
		    };
			
			public static readonly SpecialTransportWaitTimerNotificationEvent IsInitTimer = new SpecialTransportWaitTimerNotificationEvent(SpecialTransportWaitTimerEnum.IsInitTimer, "IsInitTimer");
			public static readonly SpecialTransportWaitTimerNotificationEvent IsWaitUntilTimeElapsed = new SpecialTransportWaitTimerNotificationEvent(SpecialTransportWaitTimerEnum.IsWaitUntilTimeElapsed, "IsWaitUntilTimeElapsed");
			public static readonly SpecialTransportWaitTimerNotificationEvent IsWaitUntilUserResumes = new SpecialTransportWaitTimerNotificationEvent(SpecialTransportWaitTimerEnum.IsWaitUntilUserResumes, "IsWaitUntilUserResumes");
        }


        #endregion


        /// <summary>
        /// Kept so DisposeTimer can remove the connection handler from the same instance it was
        /// attached to.
        /// </summary>
        IRobotAPI _robotApi;
        /// <summary>
        /// Tags this worker's timer in the shared Timer status notifications. Elapse notices
        /// carrying another id are ignored.
        /// </summary>
        readonly Guid _notifierId = Guid.NewGuid();


        protected override void InitLogger()
        {
            Logger = new Logger(this, "SpecialTransportWaitTimerWorker");
        }


        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            switch ((int)eventCommand.NotificationEvent)
            {
                #region START WAIT COMMAND

                // IsCancel starts the wait exactly like IsExecute. Either is accepted only from
                // Idling; in any other state the transition is logged and nothing else happens.
                case NotificationEvent.Enum.IsCancel:
                case NotificationEvent.Enum.IsExecute:

                    if (CurrentState == State.Idling)
                    {
                        // Handlers are attached before the timer is started, so the elapse
                        // notification cannot arrive before anyone is listening.
                        InitEvents();
                        NotifyEvent(SpecialTransportWaitTimerNotificationEvent.IsInitTimer);
                        return;
                    }

                    LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                    break;

                #endregion

                #region WAIT COMMAND BEGINS

                // Expects Idling because the IsExecute branch posts this event without switching
                // state.
                case SpecialTransportWaitTimerNotificationEvent.SpecialTransportWaitTimerEnum.IsInitTimer:

                    if (CurrentState == State.Idling)
                    {
                        SwitchState(SpecialTransportWaitTimerState.InitiatingTimer);
                    
                        InitTimer();
                    
                        // Posted to the queue rather than handled inline, so it runs after
                        // InitTimer has set the state. It is accepted only if the state is still
                        // InitiatingTimer.
                        NotifyEvent(SpecialTransportWaitTimerNotificationEvent.IsWaitUntilTimeElapsed);
                        return;
                    }

                    LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                    break;


                case SpecialTransportWaitTimerNotificationEvent.SpecialTransportWaitTimerEnum.IsWaitUntilTimeElapsed:

                    if (CurrentState == SpecialTransportWaitTimerState.InitiatingTimer)
                    {
                        SwitchState(SpecialTransportWaitTimerState.WaitingUntilTimeElapsed);
                        ApplicationController.RobotState = RobotState.RobotPausedWaiting;
                        ApplicationController.InvalidateRequerySuggested();
                        ApplicationController.NotifyStatus(StatusNotification.WaitCommand);
                        return;
                    }

                    LogInvalidStateTransition(eventCommand.NotificationEvent, SpecialTransportWaitTimerState.InitiatingTimer);
                    break;

                #endregion

                #region PAUSE AND RESUME

                // Pause is honoured only while waiting for the timer. In other states it is
                // ignored without logging.
                case NotificationEvent.Enum.IsPause:
					
					if (CurrentState == SpecialTransportWaitTimerState.WaitingUntilTimeElapsed)
                    {
						SwitchState(State.Pausing);
                    }
					break;
				
                // Resume is accepted in any state. It finishes this worker and reports IsExecuted
                // to the parent through ResumeRun.
                case NotificationEvent.Enum.IsResume:
                    SwitchState(State.Finished);
                    ResumeRun();
					break;

				#endregion

				#region DISPOSE AND STOPPING

				// Stop is accepted in any state. With a parent, the parent is told IsStopped; only
				// a worker without a parent disposes itself.
				case NotificationEvent.Enum.IsStop:
                    SwitchState(State.Stopping);
                    DisposeTimer();
                
                    if (ParentListener != null)
                    {
                        ParentListener.NotifyEvent(NotificationEvent.IsStopped);
                    }
                    else
                    {
                        NotifyDispose();
                    } 
                    
                    break;

                #endregion

                default: break;
			}
		}
		

		/// <summary>
		/// End path for a resume. Unlike the elapsed path, it also clears the status with
		/// StatusNotification.None, and it does not dispose the worker when there is no parent.
		/// </summary>
		void ResumeRun()
		{
			IAdvancedEventMessagesToCsvService eventMessagesToCsvService =
                ApplicationContext.Context().GetInstance<IAdvancedEventMessagesToCsvService>();

		    eventMessagesToCsvService.LogEvent(
		        new AdvancedEventCsvMessage(
		            AdvancedEventCsvNotification.RobotIdleAgainAfterUserPause, null, null));

            ApplicationController.NotifyStatus(StatusNotification.None);
		    ApplicationController.RobotState = RobotState.Idling;
            ApplicationController.NotifyStatus(StatusNotification.ChangeProgressState);
            ApplicationController.InvalidateRequerySuggested();
			DisposeTimer();

			if (ParentListener != null)
			{
				ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
			}
		}


		void InitTimer()
		{
			// Text lookup whose second argument is the default used for the status bar message.
			ModuleTextsCache texts = new ModuleTextsCache("Piro", "SpecialTransportWaitTimerWorker");
			SpecialCommandWaitTCmd tCmd = TransportCommand as SpecialCommandWaitTCmd;

			// A wrong command type is reported to the parent and the state becomes
			// ProcessingError. The IsWaitUntilTimeElapsed posted afterwards is then logged as an
			// invalid transition, because the state is no longer InitiatingTimer.
			if (tCmd == null)
			{
				if (ParentListener != null)
				{
                    ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(new ArgumentException("TransportCommand is not of type SpecialCommandWaitTCmd")));
				}
				
				SwitchState(State.ProcessingError);
				return;
			}

            SpecialFluidTransportWaitCommand waitCommand = tCmd.FluidTransport as SpecialFluidTransportWaitCommand;
		    
            if (waitCommand == null)
		    {
                if (ParentListener != null)
                {
                    ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(new ArgumentException("FluidTransport is not of type SpecialFluidTransportWaitCommand")));
                }

                SwitchState(State.ProcessingError);
                return;
		    }

			// A duration below 1 returns without starting a timer or sending any status. The
			// posted IsWaitUntilTimeElapsed still moves the state to WaitingUntilTimeElapsed, so
			// the worker then ends through a resume or a stop.
			if (waitCommand.WaitDuration < 1)
			{
				return;
			}

			// init the timer
			TimerNotificationArgs args = new TimerNotificationArgs();
			// WaitDuration is in seconds; for example, 30 requests a 30-second countdown from
			// whatever handles StatusNotification.Timer.
			args.SecondsToWait = waitCommand.WaitDuration;
            args.ReasonAbbr = TimerNotificationArgs.Reason.StartTimer;
			// This id comes back in the TimerElapsed notification and is compared in
			// AppCtrlOnNotifyStatusEvent.
			args.NotifierId = _notifierId;

			ApplicationController.NotifyStatus(StatusNotification.Timer, args);

			// A separate WaitCommand notification announces a Pausing wait with the same duration.
			WaitCommandNotificationArgs waitArgs = new WaitCommandNotificationArgs(WaitCommandType.Pausing);
			waitArgs.SecondsToWait = waitCommand.WaitDuration;

            ApplicationController.NotifyStatus(StatusNotification.WaitCommand, waitArgs);

            var eventArgs = new WriteTextToStatusbarNotificationObjectArgs(texts.GetText("RobotPauseWhileTimerActive", "Robot paused until time is elapsed..."), false);
            ApplicationController.NotifyStatus(StatusNotification.WriteTextToStatusbar, eventArgs);
		}
		

		void InitEvents()
		{
		    ApplicationContext applicationContext = ApplicationContext.Context();
		    _robotApi = applicationContext.GetInstance<IRobotAPI>();

			// This handler and the connection handler below are both removed in DisposeTimer.
			ApplicationController.NotifyStatusEvent += AppCtrlOnNotifyStatusEvent;

		    _robotApi.RobotConnectionStateChanged += RobotApiRobotConnectionStateChanged;

		    // Records the start of the wait among the current project's execution events.
		    RobotExecutionEvent robotExecutionEvent = new RobotExecutionEvent(TransportCommand);
		    ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotExecutionEvent);
		}

        /// <summary>
        /// A disconnect only drops the subscriptions and the timer. The state is left unchanged and
        /// the parent is not notified.
        /// </summary>
        void RobotApiRobotConnectionStateChanged(RobotConnectionStateEventArgs e)
        {
            if (e.ConnectionState == RobotConnectionState.Disconnected)
            {
                DisposeTimer();
            }
        }


        /// <summary>
        /// Called by the application controller for every status notification, not through this
        /// worker's queue. The resume case therefore posts IsResume instead of changing state here.
        /// </summary>
        void AppCtrlOnNotifyStatusEvent(object sender, NotifyStatusEventArgs notifyStatusEventArgs)
        {
            try
            {
                switch (notifyStatusEventArgs.StatusNotification)
                {
                    #region TIMER ELAPSED

                    case StatusNotification.Timer :
                        {
                            TimerNotificationArgs timerData = notifyStatusEventArgs.StatusNotificationArguments as TimerNotificationArgs;

                            // Any Timer notification without TimerNotificationArgs aborts this
                            // worker with an error, whoever sent it.
                            if (timerData == null)
                            {
                                DisposeTimer();

                                if (ParentListener != null)
                                {
                                    ParentListener.NotifyEvent(NotificationEvent.IsError,
                                                               new RobotErrorNotification(
                                                                   new ArgumentException(
                                                                       "Status notification arguments are not of type TimerNotificationArgs.")));
                                }

                                return;
                            }

                            // Only this worker's own elapse counts. StartTimer and DisposeTimer
                            // notices, and other workers' timers, fall through.
                            if (timerData.ReasonAbbr == TimerNotificationArgs.Reason.TimerElapsed && timerData.NotifierId == _notifierId)
                            {
                                // The WaitToEnd event is recorded whenever this timer elapses,
                                // even when the state is no longer WaitingUntilTimeElapsed, for
                                // example after a pause.
                                DisposeTimer();
                                RobotNotificationEvent robotNotificationEvent = new RobotNotificationEvent(RobotNotificationCode.WaitToEnd);
                                robotNotificationEvent.OptionalDataString = "WaitingTimeElapsed";
                                ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotNotificationEvent);

                                // In Pausing, the elapse only disposes the timer; the worker then
                                // finishes when IsResume arrives.
                                if (CurrentState == SpecialTransportWaitTimerState.WaitingUntilTimeElapsed)
                                {
                                    IAdvancedEventMessagesToCsvService eventMessagesToCsvService =
                                        ApplicationContext.Context().GetInstance<IAdvancedEventMessagesToCsvService>();

                                    eventMessagesToCsvService.LogEvent(
                                        new AdvancedEventCsvMessage(
                                            AdvancedEventCsvNotification.RobotIdleAgainAfterUserPause, null, null));

                                    ApplicationController.RobotState = RobotState.Idling;
                                    ApplicationController.NotifyStatus(StatusNotification.ChangeProgressState);
                                    ApplicationController.InvalidateRequerySuggested();

                                    // Unlike ResumeRun, this path disposes a worker that has no
                                    // parent.
                                    if (ParentListener != null)
                                    {
                                        ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
                                    }

                                    else
                                    {
                                        NotifyDispose();
                                    }
                                }
                            }

                            break;
                        }

                    #endregion

                    #region RESUME BEFORE TIMER ELAPSED

                    // Any ButtonStatus notification while waiting counts as an early resume; its
                    // arguments are not inspected.
                    case StatusNotification.ButtonStatus :
                            if (CurrentState == SpecialTransportWaitTimerState.WaitingUntilTimeElapsed)
                            {
                                RobotNotificationEvent robotNotificationEvent = new RobotNotificationEvent(RobotNotificationCode.WaitToEnd);
                                robotNotificationEvent.OptionalDataString = "UserResumedBeforeElapsed";
                                ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotNotificationEvent);
                                NotifyEvent(NotificationEvent.IsResume);
                            }

                        break;
                    #endregion
                    
                }

            }
            catch (Exception ex)
            {
                // Any exception here ends the worker. The subscriptions are dropped and the parent
                // receives the exception, or the worker disposes itself if there is no parent.
                SwitchState(State.ProcessingError);
                DisposeTimer();

                if (ParentListener != null)
                {
                    ParentListener.NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(ex));
                }
                else
                {
                    NotifyDispose();
                }
            }
        }

        void DisposeTimer()
        {
            // Unsubscribing first keeps the DisposeTimer notification sent below from re-entering
            // AppCtrlOnNotifyStatusEvent and being treated as a timer event.
            ApplicationController.NotifyStatusEvent -= AppCtrlOnNotifyStatusEvent;
            // _robotApi stays null until InitEvents has set it.
            if (_robotApi != null)
            {
                _robotApi.RobotConnectionStateChanged -= RobotApiRobotConnectionStateChanged;
            }
            // Only the DisposeTimer reason is set; NotifierId and SecondsToWait keep their
            // defaults.
            TimerNotificationArgs eventArgs = new TimerNotificationArgs();
            eventArgs.ReasonAbbr = TimerNotificationArgs.Reason.DisposeTimer;
            ApplicationController.NotifyStatus(StatusNotification.Timer, eventArgs);
		}
    }
}
