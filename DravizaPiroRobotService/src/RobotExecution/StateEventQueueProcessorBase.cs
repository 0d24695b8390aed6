using System;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Draviza.Common.Utils;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.RobotService.RobotExecution.Interfaces;

namespace Draviza.Piro.RobotService.RobotExecution
{
    /// <summary>
    /// Base of the execution handler, the workflows and the jobs: a state machine whose events
    /// are queued and handled one after another on a thread of its own. A child workflow reports
    /// to its parent through the parent's IEventListener.
    /// </summary>
    public abstract class StateEventQueueProcessorBase : IEventListener, IDisposable
    {
        private readonly NotificationQueue<EventCommand> _eventQueue;
        private State _currentState = State.Idling;
        private State _previousState = State.Idling;
        private bool _isDisposed;

        protected StateEventQueueProcessorBase()
        {
            InitLogger();
            _eventQueue = new NotificationQueue<EventCommand>(this);
            var thread = new Thread(ProcessEvents);
            thread.IsBackground = true;
            thread.Name = GetType().Name;
            thread.Start();
        }

        #region Properties

        protected Logger Logger { get; set; }

        protected NotificationQueue<EventCommand> EventQueue
        {
            get { return _eventQueue; }
        }

        protected IEventListener ParentListener { get; private set; }

        protected IApplicationController ApplicationController { get; private set; }

        protected IRobotAPI RobotApi { get; private set; }

        public TransportCommandBase TransportCommand { get; private set; }

        protected StateEventQueueProcessorBase ChildEventQueueProcessor { get; set; }

        protected State CurrentState
        {
            get { return _currentState; }
            set { _currentState = value; }
        }

        protected State PreviousState
        {
            get { return _previousState; }
        }

        #endregion

        public virtual void Init(IEventListener parentListener, IApplicationController applicationController,
            TransportCommandBase transportCommand, IRobotAPI robotApi = null)
        {
            ParentListener = parentListener;
            ApplicationController = applicationController;
            TransportCommand = transportCommand;
            RobotApi = robotApi;
            // The user interface shows the step on its own thread; the queue thread goes on.
            if (applicationController != null && applicationController.Dispatcher != null)
            {
                applicationController.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(InvokeGUIThread));
            }
        }

        #region IEventListener

        public void NotifyEvent(EventCommand eventCommand)
        {
            if (!_isDisposed)
            {
                _eventQueue.Enqueue(eventCommand);
            }
        }

        public void NotifyEvent(NotificationEvent notificationEvent, object data)
        {
            NotifyEvent(new EventCommand(notificationEvent, data));
        }

        public void NotifyEvent(NotificationEvent notificationEvent)
        {
            NotifyEvent(new EventCommand(notificationEvent));
        }

        /// <summary>
        /// Handled at once on the caller's thread, outside the state machine.
        /// </summary>
        public void NotifySyncEvent(EventCommand eventCommand)
        {
            HandleSyncEvent(eventCommand);
        }

        public void NotifyDispose()
        {
            Dispose();
        }

        /// <summary>
        /// Dispenses what the tip holds and moves the robot home when the hood is opened; the
        /// workflows add what their step needs.
        /// </summary>
        public virtual void IsDispenseAllAndMoveToHomePosition()
        {
            Logger.Info("IsDispenseAllAndMoveToHomePosition called in state " + CurrentState);
        }

        #endregion

        protected virtual void InitLogger()
        {
            Logger = new Logger(this, GetType().Name);
        }

        protected abstract void HandleStateTransition(EventCommand eventCommand);

        /// <summary>
        /// Synchronous events go up to the parent unless a workflow handles them itself.
        /// </summary>
        protected virtual void HandleSyncEvent(EventCommand eventCommand)
        {
            if (ParentListener != null)
            {
                ParentListener.NotifySyncEvent(eventCommand);
            }
        }

        /// <summary>
        /// Runs on the user interface thread when the workflow is started.
        /// </summary>
        protected virtual void InvokeGUIThread()
        {
        }

        protected void SwitchState(State newState)
        {
            Logger.Debug("Switching state from " + _currentState + " to " + newState);
            _previousState = _currentState;
            _currentState = newState;
        }

        protected void LogInvalidStateTransition(NotificationEvent notificationEvent, State expectedState)
        {
            Logger.Warning("Invalid state transition: " + notificationEvent + " received in state " + CurrentState +
                           ", expected state " + expectedState + ".");
        }

        protected void DisposeChildProcessor()
        {
            if (ChildEventQueueProcessor != null)
            {
                ChildEventQueueProcessor.NotifyDispose();
                ChildEventQueueProcessor = null;
            }
        }

        /// <summary>
        /// The step stopped: the child goes, and the parent learns that this workflow stopped.
        /// </summary>
        protected void HandleDefaultStopWorkflow()
        {
            DisposeChildProcessor();
            SwitchState(State.Idling);
            if (ParentListener != null)
            {
                ParentListener.NotifyEvent(NotificationEvent.IsStopped);
            }
            else
            {
                NotifyDispose();
            }
        }

        /// <summary>
        /// Without a robot the step is taken as done at once.
        /// </summary>
        protected void HandleVirtualMode()
        {
            SwitchState(State.Finished);
            if (ParentListener != null)
            {
                ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
            }
            else
            {
                NotifyDispose();
            }
        }

        /// <summary>
        /// What most steps do alike: pause, resume, stop and errors go through to the child, a
        /// stop or an error to the parent. Returns false for any other event.
        /// </summary>
        protected bool HandleDefaultEvent(EventCommand eventCommand)
        {
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsVirtualMode:
                    HandleVirtualMode();
                    return true;
                case NotificationEvent.Enum.IsPause:
                    SwitchState(State.Pausing);
                    break;
                case NotificationEvent.Enum.IsResume:
                    if (CurrentState != State.Pausing)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Pausing);
                        return true;
                    }
                    SwitchState(PreviousState);
                    break;
                case NotificationEvent.Enum.IsStop:
                    SwitchState(State.Stopping);
                    if (ChildEventQueueProcessor == null)
                    {
                        HandleDefaultStopWorkflow();
                        return true;
                    }
                    break;
                case NotificationEvent.Enum.IsStopped:
                    HandleDefaultStopWorkflow();
                    return true;
                case NotificationEvent.Enum.IsError:
                    DisposeChildProcessor();
                    SwitchState(State.ProcessingError);
                    if (ParentListener != null)
                    {
                        ParentListener.NotifyEvent(eventCommand);
                    }
                    return true;
                default:
                    return false;
            }
            if (ChildEventQueueProcessor != null)
            {
                ChildEventQueueProcessor.NotifyEvent(eventCommand.NotificationEvent);
            }
            return true;
        }

        private void ProcessEvents()
        {
            while (!_isDisposed)
            {
                EventCommand eventCommand;
                try
                {
                    eventCommand = _eventQueue.Dequeue();
                }
                catch (Exception)
                {
                    // The queue was disposed while waiting.
                    return;
                }
                if (eventCommand.NotificationEvent == NotificationEvent.IsDispose)
                {
                    Dispose();
                    return;
                }
                try
                {
                    HandleStateTransition(eventCommand);
                }
                catch (Exception ex)
                {
                    Logger.ErrorException("Handling " + eventCommand.NotificationEvent + " in state " + CurrentState + " failed: " + ex.Message, ex);
                }
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool isCalledExplicitely)
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            if (isCalledExplicitely)
            {
                // A stop that came in while the step ended is still answered, so that the
                // parent's stop sequence ends.
                if (ParentListener != null && _eventQueue.QueuedNotifications.Any(e => e.NotificationEvent == NotificationEvent.IsStop))
                {
                    ParentListener.NotifyEvent(NotificationEvent.IsStopped);
                }
                DisposeChildProcessor();
                _eventQueue.Dispose();
            }
        }

        #endregion
    }
}
