/*
 * Runs a queue of transport commands one at a time, each through a fresh child workflow that has
 * this workflow as its parent. A start event copies the commands into the queue and starts the
 * first one. Each IsExecuted from a child records that command and starts the next. A pause or
 * stop holds the next command back until a resume. When the queue is empty, the run time goes to
 * the parent as a synchronous event, followed by IsExecuted. Source-empty and recreate-list events
 * from a child are passed up to the parent.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Runs the commands of an AccumulatedFluidTransportTCmd one after another (the aspiration,
    /// its dispensions and mixings, the return of the rest), each by the workflow that the
    /// JobWorkflowFactory gives for it. A multidispensing aspiration takes the tip's additional
    /// volumes. An EmptySourceWellFluidTransportTCmd, whose source ran empty, records its
    /// dispensions as not executed.
    /// </summary>
    public class AccumulatedFluidTransportWorkflow : StateEventQueueProcessorBase
    {
        /// <summary>
        /// Commands whose child reported IsExecuted, in the order they finished; this class only
        /// adds to it.
        /// </summary>
        private readonly List<TransportCommandBase> _executedTransportCommands = new List<TransportCommandBase>();
        /// <summary>
        /// Measures from the start event to the moment the queue runs empty; the elapsed
        /// milliseconds go into the TransportRunTimeInformation sent to the parent.
        /// </summary>
        private readonly Stopwatch _runTimeStopwatch = new Stopwatch();
        /// <summary>
        /// Commands not yet started, front first. The start event replaces it with a copy of
        /// TransportCommandList, so removing items never changes the command's own list. For an
        /// EmptySourceWellFluidTransportTCmd it keeps its earlier contents, which are empty unless
        /// changed from outside, so the run then finishes at once.
        /// </summary>
        private List<TransportCommandBase> _transportCommandsToExecute = new List<TransportCommandBase>();
        /// <summary>
        /// Set when a child finished while pausing or stopping; a later IsResume that leaves the
        /// state other than Pausing clears it and starts the next command.
        /// </summary>
        private bool _isNextCommandPending;

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it change what runs next.
        /// </summary>
        public List<TransportCommandBase> TransportCommandsToExecute
        {
            get { return _transportCommandsToExecute; }
        }

        public List<TransportCommandBase> ExecutedTransportCommands
        {
            get { return _executedTransportCommands; }
        }

        /// <summary>
        /// Null before the first command starts and again once the queue is empty.
        /// </summary>
        public TransportCommandBase TransportCommandInExecution { get; private set; }

        public Well SourceWell
        {
            get
            {
                var accumulatedTCmd = TransportCommand as AccumulatedFluidTransportTCmd;
                var aspirateFluidTCmd = accumulatedTCmd != null ? accumulatedTCmd.GetAspirationTCmd() : null;
                return aspirateFluidTCmd != null ? aspirateFluidTCmd.SourceWell : null;
            }
        }

        /// <summary>
        /// The target wells of the dispensions still to do; the return of the rest is none.
        /// </summary>
        public IEnumerable<Well> RemainingTargetWells
        {
            get
            {
                // The command in execution has already left the queue, so its well is not
                // included; for that, use RemainingTransports.
                return _transportCommandsToExecute.OfType<DispenseFluidTCmd>().Where(cmd => !(cmd is DispenseAllFluidTCmd))
                    .Select(cmd => cmd.TargetWell);
            }
        }

        /// <summary>
        /// The command in execution and the ones after it.
        /// </summary>
        public IEnumerable<TransportCommandBase> RemainingTransports
        {
            get
            {
                // A new list on each call, so callers get a snapshot; with D1 in execution and
                // [D2, R] queued, it yields [D1, D2, R].
                var remainingTransports = new List<TransportCommandBase>();
                if (TransportCommandInExecution != null)
                {
                    remainingTransports.Add(TransportCommandInExecution);
                }
                remainingTransports.AddRange(_transportCommandsToExecute);
                return remainingTransports;
            }
        }

        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            // Switching on the int value lets the constants of the nested Enum subclasses serve as
            // case labels next to the base ones.
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsExecute:
                case AccumulatedFluidTransportNotificationEvent.AccumulatedFluidTransportEnum.IsAspirate:
                    // A second start while the run is busy is logged and ignored.
                    if (CurrentState != State.Idling)
                    {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                        break;
                    }
                    SwitchState(State.Executing);
                    _runTimeStopwatch.Start();
                    var emptySourceWellTCmd = TransportCommand as EmptySourceWellFluidTransportTCmd;
                    if (emptySourceWellTCmd != null)
                    {
                        foreach (var dispenseFluidTCmd in emptySourceWellTCmd.DispenseFluidCommands)
                        {
                            dispenseFluidTCmd.RegisterAsNotExecuted(ApplicationController.GetCurrentProject());
                        }
                    }
                    else
                    {
                        _transportCommandsToExecute = ((AccumulatedFluidTransportTCmd)TransportCommand).TransportCommandList.ToList();
                    }
                    // After the handler recreated the list, the aspiration comes with its data and
                    // without the remaining volume check.
                    var aspirationWorkflowData = eventCommand.Data as AspirationWorkflowData;
                    // Passing null lets ExecuteNextTransportCommand build a plain IsExecute with
                    // the data from GetExecuteData.
                    ExecuteNextTransportCommand(aspirationWorkflowData != null
                        ? new EventCommand(AspirationWorkflow.AspirateNotificationEvent.IsAspirateWithoutRemainingVolumeCheck, aspirationWorkflowData)
                        : null);
                    break;
                case NotificationEvent.Enum.IsExecuted:
                    // Disposes the finished child before ExecuteNextTransportCommand puts a new
                    // one in ChildEventQueueProcessor.
                    DisposeChildProcessor();
                    _executedTransportCommands.Add(TransportCommandInExecution);
                    // While paused the next command waits for the resume; while stopping none follows.
                    _isNextCommandPending = CurrentState == State.Pausing || CurrentState == State.Stopping;
                    if (!_isNextCommandPending)
                    {
                        ExecuteNextTransportCommand(null);
                    }
                    break;
                case NotificationEvent.Enum.IsResume:
                    // The base handling runs first, so CurrentState already shows the resume when
                    // the pending command is checked; if the state is still Pausing, nothing
                    // starts.
                    HandleDefaultEvent(eventCommand);
                    if (_isNextCommandPending && CurrentState != State.Pausing)
                    {
                        _isNextCommandPending = false;
                        ExecuteNextTransportCommand(null);
                    }
                    break;
                case NotificationEvent.Enum.IsSourceWellEmpty:
                case NotificationEvent.Enum.IsRecreateTransportListBasedOnRemainingVolume:
                    // Passed on unchanged; the queue and the command in execution are left as they
                    // are for the parent to decide.
                    ParentListener.NotifyEvent(eventCommand);
                    break;
                default:
                    if (!HandleDefaultEvent(eventCommand))
                    {
                        Logger.Error("Invalid notification event received! " + eventCommand.NotificationEvent);
                    }
                    break;
            }
        }

        private void ExecuteNextTransportCommand(EventCommand executeCommand)
        {
            // An empty queue ends the run: the clock stops, no command is in execution, and the
            // parent gets the run time synchronously before the queued IsExecuted.
            if (_transportCommandsToExecute.Count == 0)
            {
                _runTimeStopwatch.Stop();
                TransportCommandInExecution = null;
                SwitchState(State.Finished);
                var accumulatedTCmd = TransportCommand as AccumulatedFluidTransportTCmd;
                ParentListener.NotifySyncEvent(new EventCommand(NotificationEvent.IsTransportFinishedForRunTimeEvaluation,
                    new TransportRunTimeInformation(TransportCommand, (int)_runTimeStopwatch.ElapsedMilliseconds,
                        accumulatedTCmd != null && accumulatedTCmd.IsMultidispensing, ApplicationController.ShouldDoLevelsensing)));
                ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
                return;
            }
            // Takes the front of the queue and removes it, so commands run in list order.
            TransportCommandInExecution = _transportCommandsToExecute[0];
            _transportCommandsToExecute.RemoveAt(0);
            if (executeCommand == null)
            {
                executeCommand = new EventCommand(NotificationEvent.IsExecute, GetExecuteData(TransportCommandInExecution));
            }
            // A new child for each command; Init with this as the parent makes its IsExecuted come
            // back to this workflow.
            ChildEventQueueProcessor = JobWorkflowFactory.GetWorkflowForTransportCommand(TransportCommandInExecution);
            ChildEventQueueProcessor.Init(this, ApplicationController, TransportCommandInExecution, RobotApi);
            ChildEventQueueProcessor.NotifyEvent(executeCommand);
        }

        /// <summary>
        /// A mixing command gets its well. A multidispensing aspiration with a loaded tip gets its
        /// extra volumes. Anything else gets null, and AspirationWorkflow then falls back to zero
        /// extras.
        /// </summary>
        private object GetExecuteData(TransportCommandBase transportCommand)
        {
            if (transportCommand is PerformMixingTCmd)
            {
                return ((PerformMixingTCmd)transportCommand).WellToMix;
            }
            var tip = ExecutionParamHolder.GetInstance().LoadedTip;
            var aspirateFluidTCmd = transportCommand as AspirateFluidTCmd;
            // For example, an instant dispension of 5 and a reserve of 10 aspirate 15 more than
            // the working volume and give 5 back at once.
            if (aspirateFluidTCmd != null && aspirateFluidTCmd.IsMultidispensing && tip != null)
            {
                // The reserve stays in the tip; the instant dispension goes back at once.
                return new AspirationWorkflowData(tip.AdditionalVolumeInstantDispension + tip.AdditionalVolumeReserve,
                    tip.AdditionalVolumeInstantDispension);
            }
            return null;
        }

        /// <summary>
        /// Adds IsAspirate, which starts the run the same way IsExecute does.
        /// </summary>
        public class AccumulatedFluidTransportNotificationEvent : NotificationEvent
        {
            public class AccumulatedFluidTransportEnum : Enum
            {
                public const int IsAspirate = 1;
            }

            protected AccumulatedFluidTransportNotificationEvent(int value, string name) : base(value, name)
            {
            }

            public static readonly AccumulatedFluidTransportNotificationEvent IsAspirate =
                new AccumulatedFluidTransportNotificationEvent(AccumulatedFluidTransportEnum.IsAspirate, "IsAspirate");
        }
    }
}
