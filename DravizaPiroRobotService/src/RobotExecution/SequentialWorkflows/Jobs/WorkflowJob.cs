/*
 * Lets a caller run one workflow synchronously. Run passes the job itself in as parent, starts the
 * workflow with its start event and blocks on _finished. The workflow's queue thread then calls
 * NotifyEvent, which records any error and sets _finished. Init has to come before Execute, since
 * Run hands its controller and robot API to the workflow. _finished and _exception are shared
 * between the two threads and reset at the start of each Run.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using Draviza.Piro.AppController.Interfaces;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.RobotAPI.Interface;
using Draviza.Piro.RobotService.RobotExecution.Interfaces;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    /// <summary>
    /// A job that runs one workflow to its end for a caller that waits: the job is the workflow's
    /// parent, and Execute returns on its IsExecuted or IsStopped and throws the exception of its
    /// IsError.
    /// </summary>
    public abstract class WorkflowJob : IRobotJob, IEventListener
    {
        /// <summary>
        /// Manual reset: it stays signaled after Set until the next Run resets it.
        /// </summary>
        private readonly ManualResetEvent _finished = new ManualResetEvent(false);
        private Exception _exception;

        protected IApplicationController ApplicationController { get; private set; }

        protected IRobotAPI RobotApi { get; private set; }

        public void Init(IApplicationController applicationController, IRobotAPI robotApi)
        {
            ApplicationController = applicationController;
            RobotApi = robotApi;
        }

        public abstract void Execute();

        protected void Run(StateEventQueueProcessorBase workflow, TransportCommandBase transportCommand, NotificationEvent startEvent)
        {
            // Clears a signal left from an earlier Run, which would otherwise let WaitOne return
            // at once.
            _finished.Reset();
            _exception = null;
            workflow.Init(this, ApplicationController, transportCommand, RobotApi);
            workflow.NotifyEvent(startEvent);
            // Waits without a timeout. IsPause, IsResume and every other event leave it waiting.
            _finished.WaitOne();
            // Disposes the workflow, which ends its queue thread, before any error is rethrown.
            workflow.NotifyDispose();
            if (_exception != null)
            {
                // Rethrowing through ExceptionDispatchInfo keeps the stack trace from the
                // workflow's thread.
                ExceptionDispatchInfo.Capture(_exception).Throw();
            }
        }

        public void NotifyEvent(EventCommand eventCommand)
        {
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsError:
                    var notification = eventCommand.Data as RobotErrorNotification;
                    // The notification's own exception comes first, then its message. Data that is
                    // a plain Exception is taken as it is, and anything else gets a generic
                    // message. A RobotStepWorkflow step that throws arrives here wrapped in a
                    // RobotErrorNotification.
                    _exception = notification != null ? notification.Exception ?? new ApplicationException(notification.Message)
                        : eventCommand.Data as Exception ?? new ApplicationException("The robot job failed.");
                    _finished.Set();
                    break;
                case NotificationEvent.Enum.IsExecuted:
                case NotificationEvent.Enum.IsStopped:
                    _finished.Set();
                    break;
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
        /// Run times of single jobs are not evaluated.
        /// </summary>
        public void NotifySyncEvent(EventCommand eventCommand)
        {
        }

        public void NotifyDispose()
        {
        }

        public void IsDispenseAllAndMoveToHomePosition()
        {
        }
    }
}
