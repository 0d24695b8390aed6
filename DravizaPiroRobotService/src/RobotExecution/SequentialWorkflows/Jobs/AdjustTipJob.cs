/*
 * Runs a tip-adjustment workflow and blocks until it ends. DoTipAdjustment posts IsExecute to this
 * processor's own queue, and the handler creates an AdjustTipWorkflow child, hands it the
 * dispose-tip flag and starts it. The caller's thread then polls every 100 ms until the state is
 * Finished. In this class that happens only when IsExecutionBroken or IsError is received. An
 * error is kept in _exception and rethrown after the wait. A DeviceServiceDisconnectedException
 * keeps its type, and anything else is wrapped in ApplicationException.
 */
using Draviza.Common.Utils;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.Exceptions;
using Draviza.Piro.RobotService.RobotExecution.Interfaces;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs
{
    public class AdjustTipJob : StateEventQueueProcessorBase
    {
        /// <summary>
        /// Error taken from the child's IsError data. It is cleared on Init and on each IsExecute,
        /// so a previous run's error is not rethrown.
        /// </summary>
        private System.Exception _exception;

        protected override void InitLogger()
        {
            Logger = new Logger(this, "AdjustTipJob");
        }


        public override void Init(IEventListener parentListener, Draviza.Piro.AppController.Interfaces.IApplicationController applicationController,
             TransportCommandBase transportCommand, Draviza.Piro.RobotService.RobotAPI.Interface.IRobotAPI robotApi = null)
        {
            base.Init(parentListener, applicationController, transportCommand, robotApi);
            _exception = null;
        }


        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            // Only IsExecute, IsExecutionBroken and IsError change anything. Every other event,
            // including IsExecuted, falls to the default branch and is ignored.
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsExecute:
                    _exception = null;
                    Executing();
                    break;

                case NotificationEvent.Enum.IsExecutionBroken:
                    // Finished with no stored error releases the polling loop in DoTipAdjustment,
                    // so a broken run returns normally instead of throwing.
                    SwitchState(State.Finished);
                    DisposeChildProcessor();
                    NotifyDispose();
                    break;

                //error occured
                case NotificationEvent.Enum.IsError:
                    DisposeChildProcessor();
                    ShowingErrorMessage(eventCommand.Data);
                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Copied to the child in Executing, so it must be set before DoTipAdjustment is called to
        /// take effect.
        /// </summary>
        public bool ShouldDisableDiposeTipAfterTipLengthCheck { get; set; }

        //main method called when tip ajustment function was called
        public void DoTipAdjustment()
        {
            try
            {
                NotifyEvent(NotificationEvent.IsExecute);

                // Blocks the calling thread. Event handling happens on the queue, which is what
                // eventually moves the state to Finished.
                while (CurrentState != State.Finished)
                {
                    System.Threading.Thread.Sleep(100);
                }

                if (_exception != null)
                {
                    // A disconnect keeps its own type so callers can tell it from other failures.
                    // The message and inner exception are kept in both cases.
                    if (_exception is DeviceServiceDisconnectedException)
                        throw new DeviceServiceDisconnectedException(_exception.Message, _exception);

                    throw new System.ApplicationException(_exception.Message, _exception);
                }
            }
            finally
            {
                // Runs on both normal return and throw, so the child is disposed however the wait
                // ended.
                DisposeChildProcessor();
                NotifyDispose();
            }
        }




        #region step methods

        private void Executing()
        {
            SwitchState(State.Executing);
            ChildEventQueueProcessor = new AdjustTipWorkflow();
            ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommand, RobotApi);
            (ChildEventQueueProcessor as AdjustTipWorkflow).ShouldDisableDiposeTipAfterTipLengthCheck = ShouldDisableDiposeTipAfterTipLengthCheck;
            ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute);
        }

        private void ShowingErrorMessage(object errorData)
        {
            SwitchState(State.ProcessingError);

            // Error data may be an exception, a RobotErrorNotification wrapping one, or anything
            // else. Anything else becomes a generic ApplicationException, so _exception is never
            // left null on this path.
            if (errorData is System.Exception)
            {
                _exception = errorData as System.Exception;
            }
            else if (errorData is RobotErrorNotification)
            {
                _exception = (errorData as RobotErrorNotification).Exception;
            }
            else
            {
                _exception = new System.ApplicationException("Unknown error type happened! Data object is not of type exception.");
            }

            DisposeChildProcessor();
            NotifyDispose();
            // Finished is set last, after _exception is stored, so the polling loop never sees
            // Finished before the error is available.
            SwitchState(State.Finished);
        }



        #endregion
    }
}
