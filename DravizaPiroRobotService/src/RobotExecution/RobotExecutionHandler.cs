/*
 * Runs a robot project as a state machine. It builds a queue of transport commands from the
 * current project's fluid transports and hands them one at a time to a child workflow processor.
 * It then reacts to the events that come back: executed, source well empty, pause, resume, stop,
 * stopped, error, finished, hood open and tip refill. When a source well runs dry or a tip has to
 * be refilled, the remaining queue is rewritten in place: accumulated transports are replaced or
 * split, and tip fetch and dispose commands are adjusted. Per-transport run times are collected in
 * a nested dictionary, read from an XML file once imports are satisfied and written back on a
 * status notification. The queue, the current command and the child processor are shared state
 * that the event handlers read and change.
 */
namespace Draviza.Piro.RobotService.RobotExecution {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.IO;
    using System.Linq;
    using System.Windows.Threading;
    using System.Xml.Serialization;
    using Draviza.Common.Texts;
    using Draviza.Common.Utils;
    using Draviza.Piro.AppController;
    using Draviza.Piro.AppController.Interfaces;
    using Draviza.Piro.AppController.Services;
    using Draviza.Piro.AppController.StatusEvents;
    using Draviza.Piro.Domain;
    using Draviza.Piro.Domain.ExecutedEvents;
    using Draviza.Piro.Domain.Services;
    using Draviza.Piro.Domain.TransportCommands;
    using Draviza.Piro.RobotService.Exceptions;
    using Draviza.Piro.RobotService.PathFinder;
    using Draviza.Piro.RobotService.RobotAPI;
    using Draviza.Piro.RobotService.RobotAPI.Exceptions;
    using Draviza.Piro.RobotService.RobotAPI.Interface;
    using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows;
    using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
    using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Params;
    using Draviza.Piro.RobotService.RobotSessionLogging;
    using NLog;
    using BrandingService = Draviza.Piro.AppController.Services.BrandingService;
    using AdvancedEventMessagesToCsvServiceCsvNotification =
        AppController.Services.AdvancedEventMessagesToCsvService.AdvancedEventCsvNotification;
    using AdvancedEventMessagesToCsvServiceCsvMessage =
        AppController.Services.AdvancedEventMessagesToCsvService.AdvancedEventCsvMessage;

    /// <summary>
    /// Exported through MEF. OnImportsSatisfied initialises the base queue processor with no
    /// parent, so this handler is the top of the workflow tree. Child workflows are created per
    /// command and receive this instance as their parent.
    /// </summary>
    [Export]
    public class RobotExecutionHandler : StateEventQueueProcessorBase, IPartImportsSatisfiedNotification {
        /// <summary>
        /// Localised texts for the warning dialogs. GetText takes a key and a fallback text, which
        /// is shown when the key is unknown.
        /// </summary>
        private readonly ModuleTextsCache _moduleTexts = new ModuleTextsCache("Piro", "RobotExecutionHandler");

        /// <summary>
        /// Filled by MEF before OnImportsSatisfied runs. It is null until composition completes.
        /// </summary>
        [Import]
        private IApplicationController _applicationController;
        [Import]
        private IRobotAPI _robotApi;
        /// <summary>
        /// Collects sample errors for a run. It is cleared on each start or UV resume request and
        /// written once when the run finishes.
        /// </summary>
        [Import]
        private ISampleErrorsToCsvService _sampleErrorsToCsvService;
        /// <summary>
        /// Receives an advanced event for every wait command that is dequeued, telling
        /// user-confirmation waits apart from fixed delays.
        /// </summary>
        [Import]
        private IAdvancedEventMessagesToCsvService _advancedEventMessagesToCsvService;

        /// <summary>
        /// Pending commands of the current run, taken from the front by
        /// ExecuteRobotTransportCommand and ContinueFromTransportListRecreation. The empty-well and
        /// tip-refill paths edit it in place by index. It stays null until the first
        /// StartRobotExecution.
        /// </summary>
        private TransportCommandQueue _transportCommandQueueToExecute;
        /// <summary>
        /// Commands already handed out and finished. A fresh queue is created on each start, it is
        /// filled on IsExecuted and IsSourceWellEmpty, and it is cleared when a stop completes.
        /// </summary>
        private Queue<TransportCommandBase> _executedTransportCommandQueue;
        /// <summary>
        /// Command currently owned by the child processor. It is cleared once moved to the executed
        /// queue or when a stop completes, so null means no queued command is in progress. The UV
        /// program never sets it.
        /// </summary>
        private TransportCommandBase _currentTransportCommand;
        /// <summary>
        /// True while dispose-tip, dispense-all or move-home jobs run synchronously on the calling
        /// thread. CommandManager requery is invalidated on each change so UI commands can re-check
        /// the public flag.
        /// </summary>
        private bool _isProcessingSynchronousCommands;
        /// <summary>
        /// Run-time statistics, keyed by each transport's run-time estimation key. Each inner
        /// dictionary holds "values", a list of measured milliseconds, and "avg", a one-element
        /// list holding their integer mean.
        /// </summary>
        private SerializableDictionary<string, SerializableDictionary<string, List<int>>> _transportRunTimeEstimation = new SerializableDictionary<string, SerializableDictionary<string, List<int>>>();

        /// <summary>
        /// Handle status events
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NotifyStatusEventHandler(object sender, NotifyStatusEventArgs e) {
            // Only this notification is acted on; every other status is ignored. The path is the
            // same one OnImportsSatisfied reads from: the common application data folder, the
            // branding repository directory, then RuntimeEstimationInfo.xml.
            if (e.StatusNotification == StatusNotification.SaveTransportEstimationForAllTransportsOnRunStop) {
                var filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                filePath = Path.Combine(filePath, BrandingService.Branding.RepositoryDir);
                filePath = Path.Combine(filePath, "RuntimeEstimationInfo.xml");
                var xs = new XmlSerializer(typeof (SerializableDictionary<string, SerializableDictionary<string, List<int>>>));
                // A StreamWriter on a path replaces any existing file, so each save writes the
                // full statistics again. I/O or serialization exceptions are not caught here.
                using (TextWriter writer = new StreamWriter(filePath)) {
                    xs.Serialize(writer, _transportRunTimeEstimation);
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Init logger
        /// </summary>
        protected override void InitLogger() {
            // Named logger used by the base processor and by every log call in this class.
            Logger = new Common.Utils.Logger(this, "RobotExecutionHandler");
        }

        /// <summary>
        /// Handles events outside the state machine. Only finished-transport timing is used: data
        /// that is not a TransportRunTimeInformation is ignored, and any exception is logged and
        /// not rethrown.
        /// </summary>
        protected override void HandleSyncEvent(EventCommand eventCommand) {
            try {
                // The case labels are int constants from NotificationEvent.Enum, so the event is
                // cast to int to switch on it.
                switch ((int) eventCommand.NotificationEvent) {
                    case NotificationEvent.Enum.IsTransportFinishedForRunTimeEvaluation:
                        var runTimeInfo = eventCommand.Data as TransportRunTimeInformation;
                        if (runTimeInfo != null) {
                            RegisterTransportRunTimeInformation(runTimeInfo);
                        }
                        break;
                }
            } catch (Exception ex) {
                Logger.ErrorException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Handle state transition
        /// </summary>
        /// <param name="eventCommand"></param>
        protected override void HandleStateTransition(EventCommand eventCommand) {
            // Main state machine. Each case checks CurrentState, updates the queues and the child
            // processor, and then either starts the next command or raises a follow-up event.
            // Follow-up events such as IsStop, IsStopped and IsFinished go through NotifyEvent and
            // come back into this method.
            switch ((int) eventCommand.NotificationEvent) {
                case NotificationEvent.Enum.IsResumeUvProgram:
                    // The CSV error log is cleared before the state check, so a rejected request
                    // also clears it.
                    _sampleErrorsToCsvService.Clear();
                    // A UV program can only start from Idling. In any other state the request is
                    // logged as an invalid transition and dropped.
                    if (CurrentState != State.Idling) {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                        return;
                    }
                    StartRobotUVProgram();
                    break;
                // A run can only start from Idling. StartRobotExecution builds the queue and
                // starts the first command.
                case NotificationEvent.Enum.IsStart:
                    _sampleErrorsToCsvService.Clear();
                    if (CurrentState != State.Idling) {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Idling);
                        return;
                    }
                    StartRobotExecution();
                    break;
                // The child workflow finished its command. That command is archived and the child
                // disposed before the next one is chosen, because ExecuteRobotTransportCommand
                // installs a new child.
                case NotificationEvent.Enum.IsExecuted:
                    if (CurrentTransportCommand != null) {
                        _executedTransportCommandQueue.Enqueue(CurrentTransportCommand);
                        _currentTransportCommand = null;
                    }
                    if (ChildEventQueueProcessor != null) {
                        ChildEventQueueProcessor.NotifyDispose();
                        ChildEventQueueProcessor = null;
                    }
                    // During error handling or stopping no new command is started; the pending
                    // IsStop or IsStopped path finishes the run.
                    if (CurrentState == State.ProcessingError || CurrentState == State.Stopping) {
                        break;
                    }
                    // The UV program has no queue. Its completion moves to StoppingUvProgram and
                    // raises IsStopped, which runs the UV deactivation branch.
                    if (CurrentState == RobotExecutionHandlerState.ExecutingUvProgram) {
                        SwitchState(RobotExecutionHandlerState.StoppingUvProgram);
                        NotifyEvent(NotificationEvent.IsStopped);
                    } else {
                        // Starts the next queued command. An empty queue turns into IsStop
                        // carrying "ProjectFinished".
                        ExecuteRobotTransportCommand();
                    }
                    break;
                // Data must be the empty Well; the direct cast throws for anything else. The
                // branch reports the dispensions that can no longer happen, replaces every queued
                // accumulated transport that draws from this well, and then continues with the
                // next command.
                case NotificationEvent.Enum.IsSourceWellEmpty:
                    if (CurrentTransportCommand != null) {
                        _executedTransportCommandQueue.Enqueue(CurrentTransportCommand);
                        _currentTransportCommand = null;
                    }
                    var emptySourceWorkflow = ChildEventQueueProcessor as AccumulatedFluidTransportWorkflow;
                    var emptySourceWell = (Well) eventCommand.Data;
                    // An alternative well takes its content from its parent, so the sample-or-mix
                    // checks below look at the original content.
                    var emptySourceContent = !emptySourceWell.IsAlternativeWell ? emptySourceWell.Content : emptySourceWell.AlternativeWellParentContent;
                    if (emptySourceWorkflow != null && emptySourceContent is Sample) {
                        _sampleErrorsToCsvService.Log(emptySourceWorkflow.TransportCommandInExecution);
                    }
                    // For a mix going into a reaction, the current workflow's remaining target
                    // wells are marked incomplete, and a skip message is registered for each of
                    // them (shouldRegister is true).
                    if (emptySourceContent is Mix && emptySourceWorkflow.TransportCommand.FluidTransport.Target is ReactionDefinition) {
                        AddEmptyRemainingReactionWellsMessageToPostRunReport(emptySourceWorkflow.RemainingTargetWells, emptySourceWell, true);
                    }
                    // For a sample going into a reaction, the dispensions the current workflow
                    // still had pending are reported as missing, one report entry each, and a
                    // warning sound is played.
                    if (emptySourceContent is Sample && emptySourceWorkflow.TransportCommand.FluidTransport.Target is ReactionDefinition) {
                        var remainingCommands = emptySourceWorkflow.TransportCommandsToExecute;
                        var missingDispensionCmds = new List<DispenseFluidTCmd>();
                        foreach (var remainingCommand in remainingCommands) {
                            // A leading aspiration at index 0 is skipped. After that, consecutive
                            // dispense commands are collected until the first command of another
                            // type. Example: [Aspirate, Dispense A, Dispense B, X] with X not a
                            // dispense yields A and B.
                            if (remainingCommand is AspirateFluidTCmd && remainingCommands.IndexOf(remainingCommand) == 0) {
                                continue;
                            }
                            if (!(remainingCommand is DispenseFluidTCmd)) {
                                break;
                            }
                            missingDispensionCmds.Add(remainingCommand as DispenseFluidTCmd);
                        }
                        AddMissingSampleDispensionStepsToPostRunReport(emptySourceWell, missingDispensionCmds);
                        PlaySound("SkippingMissingSample");
                    }
                    // The child is disposed only after its pending command lists have been read
                    // above.
                    if (ChildEventQueueProcessor != null) {
                        ChildEventQueueProcessor.NotifyDispose();
                        ChildEventQueueProcessor = null;
                    }
                    // Matching commands are collected first and replaced in a second loop, because
                    // the queue cannot be changed while foreach enumerates it. Each match is also
                    // logged as a sample error.
                    var commandsWithEmptySource = new List<TransportCommandBase>();
                    foreach (TransportCommandBase transportCommand in _transportCommandQueueToExecute) {
                        var accumulatedCmd = transportCommand as AccumulatedFluidTransportTCmd;
                        if (accumulatedCmd != null && accumulatedCmd.HasSourceWell(emptySourceWell)) {
                            commandsWithEmptySource.Add(transportCommand);
                            _sampleErrorsToCsvService.Log(transportCommand);
                        }
                    }
                    // Each match is marked incomplete for its pipettable target wells, without
                    // messages. It is then swapped, at the same index, for an
                    // EmptySourceWellFluidTransportTCmd that keeps the first aspiration, all
                    // overall target wells and a copy of the dispense list.
                    foreach (AccumulatedFluidTransportTCmd accumulatedCmd in commandsWithEmptySource) {
                        AddEmptyRemainingReactionWellsMessageToPostRunReport(accumulatedCmd.TargetWellsPipettable, emptySourceWell, false);
                        var commandIndex = _transportCommandQueueToExecute.IndexOf(accumulatedCmd);
                        _transportCommandQueueToExecute.RemoveAt(commandIndex);
                        var aspirationCmd = accumulatedCmd.TransportCommandList.OfType<AspirateFluidTCmd>().FirstOrDefault();
                        var emptySourceWellCmd = new EmptySourceWellFluidTransportTCmd(accumulatedCmd.FluidTransport);
                        emptySourceWellCmd.AspirateFluidTCmd = aspirationCmd;
                        emptySourceWellCmd.SetTargetWells(accumulatedCmd.TargetWellsOverall);
                        emptySourceWellCmd.DispenseFluidCommands = accumulatedCmd.DispenseFluidCommands.ToList();
                        _transportCommandQueueToExecute.Insert(commandIndex, emptySourceWellCmd);
                    }
                    // Replacements make the tip change in front of them unnecessary, so the
                    // dispose and fetch pairs directly before each replacement are dropped.
                    if (commandsWithEmptySource.Count > 0) {
                        CleanTransportCmdListAfterReplacingAccumulatedCmds(_transportCommandQueueToExecute);
                    }
                    ExecuteRobotTransportCommand();
                    break;
                // A pause while Idling is ignored. Otherwise the state becomes Pausing and the
                // child, if any, is told to pause.
                case NotificationEvent.Enum.IsPause:
                    if (CurrentState == RobotExecutionHandlerState.Idling) {
                        Logger.Warning("IsPause event received while current state is idling. Ignoring pause event...");
                        return;
                    }
                    SwitchState(State.Pausing);
                    if (ChildEventQueueProcessor != null) {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsPause));
                    }
                    break;
                case NotificationEvent.Enum.IsResume:
                    // Resume is accepted only from Pausing. It restores the state held before the
                    // pause (PreviousState), logs the current queue and forwards the resume to the
                    // child.
                    if (CurrentState != RobotExecutionHandlerState.Pausing) {
                        LogInvalidStateTransition(eventCommand.NotificationEvent, State.Pausing);
                        return;
                    }
                    SwitchState(PreviousState);
                    Logger.Info("Resuming, therefore logging out transport command queue...");
                    LogTransportCommandQueue();
                    if (ChildEventQueueProcessor != null) {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsResume));
                    }
                    break;
                // The error is reported, with dialog, post-run entry and log, before the state
                // changes. IsStop is then raised so the normal stop path completes the run.
                case NotificationEvent.Enum.IsError:
                    Logger.Info("IsError event received...");
                    HandleError(eventCommand);
                    SwitchState(State.ProcessingError);
                    NotifyEvent(NotificationEvent.IsStop);
                    break;

                // A stop request. A running UV program goes to StoppingUvProgram. If the run is
                // already Stopping or Idling, it goes straight to IsFinished. Any other state,
                // including ProcessingError, becomes Stopping.
                case NotificationEvent.Enum.IsStop:
                    Logger.Info("Stop event received...");
                    if (CurrentState == RobotExecutionHandlerState.ExecutingUvProgram) {
                        SwitchState(RobotExecutionHandlerState.StoppingUvProgram);
                    } else if (CurrentState == State.Stopping) {
                        NotifyEvent(NotificationEvent.IsFinished);
                        break;
                    } else if (CurrentState == RobotExecutionHandlerState.Idling) {
                        NotifyEvent(NotificationEvent.IsFinished);
                        break;
                    } else {
                        SwitchState(State.Stopping);
                    }
                    // If a child exists it is told to stop. With no child, IsStopped is raised at
                    // once with the same Data, so a "ProjectFinished" marker passes through to
                    // IsFinished.
                    if (ChildEventQueueProcessor != null && CurrentState != State.ProcessingError) {
                        ChildEventQueueProcessor.NotifyEvent(new EventCommand(NotificationEvent.IsStop));
                    } else {
                        NotifyEvent(NotificationEvent.IsStopped, eventCommand.Data);
                    }
                    break;

                // Ends a stopping run. Unexecuted commands are reported first, while the queue and
                // the child still hold them. The queues are then cleared, the tip is disposed and
                // the robot sent home, and IsFinished is raised. Any exception becomes an IsError
                // event.
                case NotificationEvent.Enum.IsStopped:
                    Logger.Info("IsStopped event received...");
                    try {
                        if (CurrentState == RobotExecutionHandlerState.ExecutingUvProgram) {
                            CurrentState = RobotExecutionHandlerState.StoppingUvProgram;
                        }
                        // UV programs have no transports, so nothing is reported as unexecuted for
                        // them.
                        if (CurrentState != RobotExecutionHandlerState.StoppingUvProgram) {
                            HandleNonPipettedSamplesAndMixesIntoTargetReactions();
                        }
                        // Normal stop: Idling, dispose the tip and go home, empty both queues,
                        // then hand Data on to IsFinished. Trace at run end: the queue empties,
                        // IsStop "ProjectFinished" arrives while Executing, the state becomes
                        // Stopping, there is no child, IsStopped "ProjectFinished" follows, then
                        // IsFinished "ProjectFinished".
                        if (CurrentState == State.Stopping) {
                            SwitchState(State.Idling);
                            HandleDisposeTipAndMoveToHomePosition();
                            if (TransportCommandQueueToExecute != null) {
                                TransportCommandQueueToExecute.Clear();
                            }
                            if (_executedTransportCommandQueue != null) {
                                _executedTransportCommandQueue.Clear();
                            }
                            _currentTransportCommand = null;
                            NotifyEvent(new EventCommand(NotificationEvent.IsFinished, eventCommand.Data));
                        } else if (CurrentState == RobotExecutionHandlerState.StoppingUvProgram ||
                                   CurrentState == RobotExecutionHandlerState.ExecutingUvProgram) {
                            // A UV stop reports UV deactivation, homes the robot and returns to
                            // Idling, but raises no IsFinished.
                            _applicationController.NotifyStatus(StatusNotification.UvDeactivation);
                            HandleDisposeTipAndMoveToHomePosition();
                            SwitchState(State.Idling);
                        }
                    } catch (Exception ex) {
                        NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(ex));    
                    } finally {
                        // The child processor is disposed whether the block above succeeded or
                        // threw.
                        DisposeChildProcessor();
                    }
                    break;

                // Final cleanup after every run. Well fluid levels are reset, the robot is marked
                // idle, the HEPA filter is turned off if the project enabled it, the session log
                // is closed, the UI is notified, sample errors are written and durations logged.
                case NotificationEvent.Enum.IsFinished:
                    Logger.Info("IsFinished event received...");
                    Logger.Info("Setting current state to Idling...");
                    DisposeChildProcessor();

                    SwitchState(State.Idling);
                    CleanupProjectAfterRun();
                    ApplicationController.RobotState = RobotState.Idle;

                    _applicationController.NotifyStatus(StatusNotification.RobotIdle);
                    // The HEPA filter is switched off only under the same conditions under which
                    // StartRobotExecution switched it on: a connected robot, real mode, and a
                    // project with the filter activated.
                    if (RobotApi.IsConnected && !ExecutionParamHolder.GetInstance().IsVirtualMode && 
                        ApplicationController.GetCurrentProject().IsHepaFilterActivated) {
                        RobotApi.HepaFilter = false;
                    }
                    RobotSessionLogger robotSessionLogger = RobotSessionLogger.GetLogger();
                    robotSessionLogger.End();

                    // Posted to the application dispatcher at Background priority, so the
                    // notification runs later on the dispatcher's thread rather than inside this
                    // handler.
                    ApplicationController.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (DispatcherOperationCallback) delegate {
                        ApplicationController.NotifyStatus(StatusNotification.ProjectFinishedAndDeckViewRefreshNeeded);
                        return true;
                    }, null);

                    // Picks the final notification. In a continuous run, no string Data gives
                    // ProjectLoadingFinishedAndDeckViewRefreshNeeded, and "ProjectFinished" gives
                    // ProjectFinishedDuringContinuousRunNotification. Every other case, including
                    // every non-continuous run, gives RunFinished.
                    var finishedNotification = StatusNotification.RunFinished;
                    if (_applicationController.IsContinuousProjectRun && string.IsNullOrEmpty(eventCommand.Data as string)) {
                        finishedNotification = StatusNotification.ProjectLoadingFinishedAndDeckViewRefreshNeeded;
                    } else if (!string.IsNullOrEmpty(eventCommand.Data as string) &&
                              (eventCommand.Data as string) == "ProjectFinished" && _applicationController.IsContinuousProjectRun) {
                        finishedNotification = StatusNotification.ProjectFinishedDuringContinuousRunNotification;
                    }
                    ApplicationController.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (DispatcherOperationCallback) delegate {
                        ApplicationController.NotifyStatus(finishedNotification);
                        return true;
                    }, null);
                    _sampleErrorsToCsvService.Write();
                    LogTransportDurations();
                    break;

                // The dispense-all and homing work runs synchronously with the robot, so it is
                // moved to a thread-pool thread and this handler returns at once.
                case NotificationEvent.Enum.IsDispenseAllAndParkOnHoodOpen:
                    Logger.Info("IsDispenseAllAndParkOnHoodOpen event received...");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(PauseAndMoveToHomePositionOnHoodOpen));
                    break;
                // Data is read with as, so it becomes null for any other type. The order matters:
                // the recreation reads the current child workflow, which is disposed only
                // afterwards, and a new child is then started on the first recreated command.
                case NotificationEvent.Enum.IsRecreateTransportListBasedOnRemainingVolume:
                    Logger.Info("IsRecreateTransportListBasedOnRemainingVolume notification received...");
                    var aspirationWorkflowData = (eventCommand.Data as AspirationWorkflowData);
                    SwitchState(State.RecreatingTransportListBasedOnRemainingVolume);
                    RecreateTransportListToFullyFillTip(aspirationWorkflowData);
                    DisposeChildProcessor();
                    ContinueFromTransportListRecreation(aspirationWorkflowData);
                    break;
            }
        }

        /// <summary>
        /// For each remaining target well, marks the well incomplete and makes every queued
        /// sample-aspirating accumulated transport skip that well. It then removes tip fetches that
        /// no longer serve any dispension, and optionally registers one skip message per well.
        /// </summary>
        private void AddEmptyRemainingReactionWellsMessageToPostRunReport(IEnumerable<Well> remainingTargetWells, Well sourceWell, bool shouldRegister = true) {
            var ex = ExecutionParamHolder.GetInstance();
            foreach (var remainingTargetWell in remainingTargetWells) {
                ex.AddIncompletePipettedWell(remainingTargetWell);
                foreach (var tranportCommand in TransportCommandQueueToExecute) {
                    var accumulatedFluidTransportTCmd = tranportCommand as AccumulatedFluidTransportTCmd;
                    if (accumulatedFluidTransportTCmd == null) {
                        continue;
                    }
                    // Only accumulated transports whose aspiration takes a Sample and that target
                    // this well are changed. Mixes and other sources keep their dispensions.
                    var aspirateFluidTCmd = accumulatedFluidTransportTCmd.GetAspirationTCmd();
                    if (aspirateFluidTCmd != null && (aspirateFluidTCmd.SourceContent is Sample) &&
                        accumulatedFluidTransportTCmd.HasTargetWell(remainingTargetWell)) {
                        accumulatedFluidTransportTCmd.SkipSampleTransportIntoTargetWell(remainingTargetWell, ApplicationController.RobotParam.PumpResolution);
                    }
                }
            }

            // Walks the queued sample-group-into-reaction transports in blocks that end where the
            // next command is a DisposeTipTCmd. Within a block it tracks the FetchTipTCmd in front
            // of a transport and whether any transport can still dispense. A block with a fetch
            // and no possible dispension gets that fetch marked for removal.
            FetchTipTCmd previousFetchTipCmd = null;
            {
                var dispensionFluidFetchTipCmd = false;
                var fetchTipCmdToRemoveFromRobotCmdList = new List<FetchTipTCmd>();
                foreach (var transportCommandToExecute in TransportCommandQueueToExecute) {
                    var accumulatedFluidTransportCmdToExecute = transportCommandToExecute as AccumulatedFluidTransportTCmd;
                    if (accumulatedFluidTransportCmdToExecute == null || !accumulatedFluidTransportCmdToExecute.IsSampleGroupIntoReactionTransport) {
                        continue;
                    }
                    if (accumulatedFluidTransportCmdToExecute.PreviousTransportCommand is FetchTipTCmd) {
                        previousFetchTipCmd = accumulatedFluidTransportCmdToExecute.PreviousTransportCommand as FetchTipTCmd;
                    }

                    if (accumulatedFluidTransportCmdToExecute.IsAtLeastOneDispensionCmdPossible) {
                        dispensionFluidFetchTipCmd = true;
                    }

                    // Block end: the flags are reset so the next block is judged on its own.
                    if (accumulatedFluidTransportCmdToExecute.NextTransportCommand is DisposeTipTCmd) {
                        // reset previous fetch tipCmd and dispensionFluidFetchTipCmd if there was no dispensionFluidCmd in previous transportCmds
                        if (!dispensionFluidFetchTipCmd && previousFetchTipCmd != null) {
                            fetchTipCmdToRemoveFromRobotCmdList.Add(previousFetchTipCmd);
                        }
                        previousFetchTipCmd = null;
                        dispensionFluidFetchTipCmd = false;
                    }
                }
                // Before project finished run: check if there are Tip cmds without a dispensionCmd in between. If so, remove them from TransportCmdQueue
                if (fetchTipCmdToRemoveFromRobotCmdList.Count > 0) {
                    // Removal happens after the scan because the queue cannot change during
                    // foreach. The DisposeTipTCmd directly before a removed fetch also goes, so no
                    // empty tip change is left. Example: [Dispose, Fetch, Acc with nothing to
                    // dispense, Dispose] loses its first two entries.
                    foreach (var tCmd in fetchTipCmdToRemoveFromRobotCmdList) {
                        if (tCmd.PreviousTransportCommand is DisposeTipTCmd) {
                            _transportCommandQueueToExecute.Remove(tCmd.PreviousTransportCommand);
                        }
                        _transportCommandQueueToExecute.Remove(tCmd);
                    }
                }

                // write message register
                if (shouldRegister) {
                    // A skip message per well is registered only when shouldRegister is true; the
                    // empty-source replacement loop passes false.
                    foreach (var remainingTargetWell in remainingTargetWells) {
                        var msg = new RobotNotificationSkipDispensionEvent(RobotNotificationCode.SkippedZeroVolumeSampleDispension,
                            sourceWell, remainingTargetWell);
                        msg.AdditionalData = remainingTargetWell.Position.FullDisplayCoordinate;
                        ApplicationController.GetCurrentProject().RegisterExecutionEvent(msg);
                    }
                }
            }
        }

        /// <summary>
        /// For every EmptySourceWellFluidTransportTCmd at index 2 or higher, the FetchTipTCmd
        /// directly before it and the DisposeTipTCmd two places before it are removed; each check
        /// is made on its own. Example: [A, Dispose, Fetch, EmptySrc] becomes [A, EmptySrc].
        /// Removals are collected first so the indices stay valid during the scan.
        /// </summary>
        internal void CleanTransportCmdListAfterReplacingAccumulatedCmds(List<TransportCommandBase> transportCommandList) {
            var transportListToReomove = new List<TransportCommandBase>();

            for (var i = 0; i < transportCommandList.Count; i++) {
                if (transportCommandList[i] is EmptySourceWellFluidTransportTCmd && i >= 2) {
                    if (transportCommandList[i - 1] is FetchTipTCmd) {
                        transportListToReomove.Add(transportCommandList[i - 1]);
                    }
                    if (transportCommandList[i - 2] is DisposeTipTCmd) {
                        transportListToReomove.Add(transportCommandList[i - 2]);
                    }
                }
            }

            foreach (TransportCommandBase transport in transportListToReomove)
                transportCommandList.Remove(transport);
        }

        /// <summary>
        /// Turns a robot error into a RobotExecutionError, registers it with the project and shows
        /// a non-blocking warning. Disconnection and timeouts are recognised by exception type;
        /// every other error is looked up by DeviceErrorCode.
        /// </summary>
        private void RegisterErrorForPostRunReport(RobotErrorNotification robotErrorNotification) {
            RobotExecutionError robotExecutionError = null;
            if (robotErrorNotification.Exception is DeviceServiceDisconnectedException) {
                Logger.Error("Device connection lost...");
                robotExecutionError = new RobotExecutionError(RobotExecutionToken.DeviceConnectionLostError, robotErrorNotification.Exception);
                ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotExecutionError);
                ApplicationController.ShowWarningMessageDialog(_moduleTexts.GetText("DeviceConnectionLostErrMsg", "A time out occurred while communicating with the robot. The robot run is stopped. Please re-start the project."), false);
            } else if (robotErrorNotification.Exception is DeviceServiceTimeoutException ||
                       robotErrorNotification.Exception is RobotServiceTimeoutException) {
                Logger.Error("Timeout happened while communicating with robot...");
                robotExecutionError = new RobotExecutionError(RobotExecutionToken.Timeout, robotErrorNotification.Exception);
                ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotExecutionError);
                ApplicationController.ShowWarningMessageDialog(_moduleTexts.GetText("Robot.Timeout", "Device connection lost."), false);
            } else {
                Logger.Error("The following exception happened: " + robotErrorNotification.DeviceErrorCode);
                // Each known device error code maps to the execution token with the matching
                // meaning. Any code not listed maps to RobotExecutionToken.Unknown.
                switch (robotErrorNotification.DeviceErrorCode) {
                    case DeviceErrorCode.ParamNotFound:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.ParamNotFound, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.PumpCapacityTooLow:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.PumpCapacityTooLow, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.PumpLimitSwitchAlwaysActive:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.PumpLimitSwitchAlwaysActive, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.PumpLimitSwitchNotFound:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.PumpLimitSwitchNotFound, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.PumpCannotReachAmbientPressure:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.PumpCannotReachAmbientPressure, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.NoTipAttached:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.NoTipAttached, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.TipAlreadyAttached:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.TipHasAlreadyBeenAttached, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.TipLost:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.TipLost, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.XAxisPositionNotReached:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.XAxisPositionNotReached, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.YAxisPositionNotReached:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.YAxisPositionNotReached, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.ZAxisPositionNotReached:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.ZAxisPositionNotReached, robotErrorNotification.Exception);
                        break;
                    case DeviceErrorCode.UnknownTipType:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.UnknownTipType, robotErrorNotification.Exception);
                        break;
                    default:
                        robotExecutionError = new RobotExecutionError(RobotExecutionToken.Unknown, robotErrorNotification.Exception);
                        break;
                }
                ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotExecutionError);
                // The token name serves as the text key and as its own fallback, so an
                // untranslated token shows its enum name.
                ApplicationController.ShowWarningMessageDialog(
                    _moduleTexts.GetText(robotExecutionError.ErrorToken.ToString(), robotExecutionError.ErrorToken.ToString()),
                    false);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread after a hood-open event. Once the tip is emptied and the
        /// robot is home, all fluid levels on the base plate are flagged dirty, stored
        /// level-sensing data is cleared and the air-aspirated flag is reset.
        /// </summary>
        private void PauseAndMoveToHomePositionOnHoodOpen(object param) {
            IsDispenseAllAndMoveToHomePosition();
            ApplicationController.GetCurrentProject().Robot.BasePlate.SetAllFluidLevelsDirty(true);
            ExecutionParamHolder.GetInstance().ClearLevelsensingHolder();
            ExecutionParamHolder.GetInstance().IsAirAspirated = false;
        }

        /// <summary>
        /// Handle disposal of current tip
        /// </summary>
        private void HandleDisposeTipAndMoveToHomePosition() {
            // Does nothing without a connected robot or in virtual mode.
            if (!RobotApi.IsConnected || ExecutionParamHolder.GetInstance().IsVirtualMode) {
                return;
            }
            // The flag is true only while the jobs below run, and requery is invalidated on both
            // edges so bound UI commands update.
            _isProcessingSynchronousCommands = true;
            ApplicationController.InvalidateRequerySuggested();
            // The tip is disposed only if one is loaded; the move to the reference position is
            // always made.
            if (RobotApi.IsTipLoaded()) {
                var disposeTipJob = new DisposeTipJob();
                disposeTipJob.Init(ApplicationController, RobotApi);
                disposeTipJob.Execute();
            }
            var moveToReferencePositionJob = new MoveToReferencePositionJob();
            moveToReferencePositionJob.Init(ApplicationController, RobotApi);
            moveToReferencePositionJob.Execute();
            _isProcessingSynchronousCommands = false;
            ApplicationController.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Sets fluid level and remaining volume to 0 for every well allocated in any existing
        /// functional area; other allocations are untouched. ExecutionParamHolder is then reset for
        /// the next run.
        /// </summary>
        private void CleanupProjectAfterRun() {
            foreach (var functionalAreaType in ApplicationController.GetCurrentProject().AllExistingFunctionalAreas) {
                var functionalArea = ApplicationController.GetCurrentProject().FindFunctionalArea(functionalAreaType);
                if (functionalArea != null) {
                    foreach (var position in functionalArea.Positions) {
                        if (position.Allocation is Well) {
                            (position.Allocation as Well).FluidLevelInWell = 0;
                            (position.Allocation as Well).RemainingVolume = 0;
                        }
                    }
                }
            }
            ExecutionParamHolder.GetInstance().Reset();
        }

        /// <summary>
        /// Chooses virtual or real mode from the connection state, builds the command queue from
        /// the project, prepares the robot, and starts the first command.
        /// </summary>
        private void StartRobotExecution() {
            Logger.Info("In StartRobotExecution...");
            // Without a connection the run is simulated. Only a real run marks the project as
            // executed and opens a robot session log.
            if (!_robotApi.IsConnected) {
                ExecutionParamHolder.GetInstance().IsVirtualMode = true;
                Logger.Info("Robot is not connected, handling virtual mode...");
            } else {
                Logger.Info("Robot is connected, handling real mode...");
                _applicationController.GetCurrentProject().ProjectExecutionInfo.IsExecuted = true;
                ExecutionParamHolder.GetInstance().IsVirtualMode = false;
                var robotSessionLogger = RobotSessionLogger.CreateSession(_applicationController.GetCurrentProject());
                robotSessionLogger.LogInfo("Robot run started...");
                robotSessionLogger.LogInfo("Pump serial number: " + _applicationController.RobotParam.PumpSerialNumber);
                robotSessionLogger.LogInfo("Pump maximum volume: " + _applicationController.RobotParam.PumpVolume);
            }
            SwitchState(State.Executing);

            var fluidTransports = _applicationController.GetCurrentProject().SortedFluidTransports;
            var transportCommandGenerator = new TransportCommandGenerator();
            // A manually sorted project uses only the valid transports of its manual repository;
            // otherwise the project's sorted transports are used.
            if (_applicationController.GetCurrentProject().IsTransportListManuallySorted) {
                transportCommandGenerator.Init(_applicationController.GetCurrentProject(),
                    _applicationController.RobotParam,
                    _applicationController.GetCurrentProject().ManualFluidTransportRepository.OnlyValidFluidTransports);
            } else {
                transportCommandGenerator.Init(_applicationController.GetCurrentProject(), _applicationController.RobotParam, fluidTransports);
            }

            _transportCommandQueueToExecute = transportCommandGenerator.RobotTransportQueue;
            // In a real run, a tip already on the robot at start gets a DisposeTipTCmd placed at
            // index 0, so the run begins without a tip.
            if (RobotApi.IsConnected && !ExecutionParamHolder.GetInstance().IsVirtualMode) {
                if (RobotApi.IsTipLoaded()) {
                    Logger.Info("A tip is loaded on project start. Add a dispose tip command at the beginning of the command list...");
                    TransportCommandQueueToExecute.Clear();
                    var list = transportCommandGenerator.RobotTransportQueue.ToList();
                    var disposeTipTCmd = new DisposeTipTCmd(new FluidTransport());

                    list.Insert(0, disposeTipTCmd);
                    _transportCommandQueueToExecute = new TransportCommandQueue(list);
                }

                if (ApplicationController.GetCurrentProject().IsHepaFilterActivated) {
                    RobotApi.HepaFilter = true;
                }

            }
            // A new executed-command queue is created for each run.
            _executedTransportCommandQueue = new Queue<TransportCommandBase>();
            LogTransportCommandQueue();
            ExecuteRobotTransportCommand();
        }

        /// <summary>
        /// Writes one line per pending command: command type, command data and runtime type.
        /// </summary>
        private void LogTransportCommandQueue() {
            Logger.Info("TransportCommandList:");
            Logger.Info("---------------------------------------------------------------------------------------------------------");
            foreach (var transportCmd in TransportCommandQueueToExecute) {
                Logger.Info(transportCmd.CommandType + ": " + transportCmd.CommandData + "  (" + transportCmd.GetType() + ")");
            }
        }

        /// <summary>
        /// Variant of ExecuteRobotTransportCommand used after a tip refill. It sends IsAspirate
        /// with the aspiration data, so the new workflow starts at its aspiration step. It makes no
        /// virtual-mode distinction, passes no waste box or mixing well, and plays no finished
        /// sound.
        /// </summary>
        private void ContinueFromTransportListRecreation(AspirationWorkflowData aspirationWorkflowData) {
            Logger.Info("In ContinueFromTransportListRecreation...");
            if (TransportCommandQueueToExecute == null || TransportCommandQueueToExecute.Count < 1) {
                Logger.Warning("ContinueFromTransportListRecreation called but not transport commands exist to execute...");
                NotifyEvent(new EventCommand(NotificationEvent.IsStop, "ProjectFinished"));
                return;
            }
            _currentTransportCommand = TransportCommandQueueToExecute.Dequeue();
            Logger.Info("Next transport command to execute is: " + CurrentTransportCommand.GetType() + ", " + CurrentTransportCommand.CommandData);
            // The factory picks the workflow type for the command. Init passes this handler as the
            // parent so the workflow's events come back here.
            ChildEventQueueProcessor = JobWorkflowFactory.GetWorkflowForTransportCommand(CurrentTransportCommand);
            ChildEventQueueProcessor.Init(this, ApplicationController, CurrentTransportCommand, RobotApi);
            Logger.Info("Sending IsAspirateWithoutRemainingVolumeCheck event to workflow handler: " + ChildEventQueueProcessor.GetType());
            // Leaves RecreatingTransportListBasedOnRemainingVolume before the workflow is started.
            SwitchState(State.Executing);
            ChildEventQueueProcessor.NotifyEvent(AccumulatedFluidTransportWorkflow.AccumulatedFluidTransportNotificationEvent.IsAspirate, aspirationWorkflowData);
        }

        /// <summary>
        /// Takes the next command, creates its workflow and starts it. With an empty queue it
        /// raises IsStop "ProjectFinished" instead, which leads to IsFinished.
        /// </summary>
        private void ExecuteRobotTransportCommand() {
            Logger.Info("In ExecuteRobotTransportCommands...");
            if (TransportCommandQueueToExecute == null || TransportCommandQueueToExecute.Count < 1) {
                Logger.Warning("ExecuteTransportCommands called but not transport commands exist to execute...");
                NotifyEvent(new EventCommand(NotificationEvent.IsStop, "ProjectFinished"));
                // The finished sound runs on a background thread, so its sleeps do not block this
                // handler, and it is skipped in continuous runs.
                if (!_applicationController.IsContinuousProjectRun) {
                    var soundThread = new System.Threading.Thread(PlayProjectFinishedSound);
                    soundThread.IsBackground = true;
                    soundThread.Start();
                }
                return;
            }

            _currentTransportCommand = TransportCommandQueueToExecute.Dequeue();
            Logger.Info("Next transport command to execute is: " + CurrentTransportCommand.GetType() + ", " + CurrentTransportCommand.CommandData);

            // Wait commands are logged as advanced events, telling a wait for user confirmation
            // apart from a fixed delay.
            if (_currentTransportCommand is SpecialCommandWaitTCmd) {
                if ((_currentTransportCommand as SpecialCommandWaitTCmd).IsWaitingForUserConfirmation) {
                    _advancedEventMessagesToCsvService.LogEvent(new AdvancedEventMessagesToCsvServiceCsvMessage(AdvancedEventMessagesToCsvServiceCsvNotification.WaitForUserConfirmation));
                } else {
                    _advancedEventMessagesToCsvService.LogEvent(new AdvancedEventMessagesToCsvServiceCsvMessage(AdvancedEventMessagesToCsvServiceCsvNotification.WaitForSpecificDelay));
                }
            }

            ChildEventQueueProcessor = JobWorkflowFactory.GetWorkflowForTransportCommand(CurrentTransportCommand);
            ChildEventQueueProcessor.Init(this, ApplicationController, CurrentTransportCommand, RobotApi);
            Logger.Info("Sending IsExecute event to workflow handler: " + ChildEventQueueProcessor.GetType());
            object cmdDataObject = null;
            // A tip disposal receives the first waste box found in the waste area, and a mixing
            // command receives the well to mix. Every other command gets null data.
            if (CurrentTransportCommand is DisposeTipTCmd) {
                var wasteArea = ApplicationController.GetCurrentProject().FindFunctionalArea<WasteArea>();
                var wasteBox = wasteArea.Positions.Where(p => p.Allocation is WasteBox).Select(p => p.Allocation as WasteBox).FirstOrDefault();
                cmdDataObject = wasteBox;
            } else if (CurrentTransportCommand is PerformMixingTCmd) {
                cmdDataObject = (CurrentTransportCommand as PerformMixingTCmd).WellToMix;
            }
            // In virtual mode the workflow gets IsVirtualMode without data; otherwise it gets
            // IsExecute with the data chosen above.
            ChildEventQueueProcessor.NotifyEvent(ExecutionParamHolder.GetInstance().IsVirtualMode
                ? new EventCommand(NotificationEvent.IsVirtualMode)
                : new EventCommand(NotificationEvent.IsExecute, cmdDataObject));
        }

        /// <summary>
        /// The UV program does not use the queue: a UVProgramTCmd with the project's duration runs
        /// in its own UvProgramWorkflow. CurrentTransportCommand stays null, so IsExecuted archives
        /// nothing.
        /// </summary>
        private void StartRobotUVProgram() {
            SwitchState(RobotExecutionHandlerState.ExecutingUvProgram);
            var uvProgram = new UVProgramTCmd(null, _applicationController.GetCurrentProject().Robot.UVProgramDuration);
            ChildEventQueueProcessor = new UvProgramWorkflow();
            ChildEventQueueProcessor.Init(this, ApplicationController, uvProgram, RobotApi);
            ChildEventQueueProcessor.NotifyEvent(NotificationEvent.IsExecute);
        }

        /// <summary>
        /// Handle error.
        /// </summary>
        /// <param name="eventCommand">An event command holding an exception.</param>
        private void HandleError(EventCommand eventCommand) {
            Logger.Info("In HandleError...");
            // The sound starts looping only if continuous warning sounds are enabled and the run
            // is not continuous. The finally block stops and disposes it when this method returns.
            // The location is replaced before playing, so the Alert_1 file is the one played.
            System.Media.SoundPlayer sound = null;
            try {
                var filePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                sound = new System.Media.SoundPlayer(filePath + "\\" + "Sounds\\Warning.wav");
                sound.SoundLocation = filePath + "\\" + "Sounds\\Alert_1.wav";
                if (_applicationController.IsContinuousWarningSoundEnabled && !_applicationController.IsContinuousProjectRun) {
                    sound.PlayLooping();
                }
                // Disconnection and timeout exceptions are wrapped in a RobotErrorNotification and
                // written back into Data, so they take the notification branch below.
                if (eventCommand.Data is DeviceServiceDisconnectedException ||
                    eventCommand.Data is DeviceServiceTimeoutException) {
                    var error = new RobotErrorNotification(eventCommand.Data as Exception);
                    eventCommand.Data = error;
                }
                // A notification is registered for the report and logged with its exception
                // details. A RobotErrorNotificationException is wrapped and registered. Any other
                // exception opens an error dialog. Data that is not an exception registers an
                // Unknown error with a fixed warning.
                if (eventCommand.Data is RobotErrorNotification) {
                    RegisterErrorForPostRunReport(eventCommand.Data as RobotErrorNotification);
                    Logger.Error("Error message: " + (eventCommand.Data as RobotErrorNotification).Message);
                    if ((eventCommand.Data as RobotErrorNotification).Exception != null) {
                        Logger.Error("Exception message: " + ((eventCommand.Data as RobotErrorNotification).Exception.Message));
                        Logger.Error("Exception stack trace: " + ((eventCommand.Data as RobotErrorNotification).Exception.StackTrace));
                    }
                } else if (eventCommand.Data is Exception) {
                    Logger.Error("Exception message: " + ((eventCommand.Data as Exception).Message));
                    Logger.Error("Exception stack trace: " + ((eventCommand.Data as Exception).StackTrace));
                    if (eventCommand.Data is RobotErrorNotificationException) {
                        RegisterErrorForPostRunReport(new RobotErrorNotification(eventCommand.Data as RobotErrorNotificationException));
                    } else {
                        ApplicationController.ShowErrorMessageDialog((eventCommand.Data as Exception).Message, eventCommand.Data as Exception);                        
                    }
                } else {
                    var robotError = new RobotExecutionError(RobotExecutionToken.Unknown);
                    ApplicationController.GetCurrentProject().RegisterExecutionEvent(robotError);
                    ApplicationController.ShowWarningMessageDialog("Unexpected error happened which terminates current robot run.", false);
                }
            } finally {
                if (sound != null) {
                    sound.Stop();
                    sound.Dispose();
                }                
            }
        }

        /// <summary>
        /// Recreate transport list to fully fill tip.
        /// </summary>
        /// <param name="aspirationWorkflowData">Parameters that can be passed from parent workflow.</param>
        private void RecreateTransportListToFullyFillTip(AspirationWorkflowData aspirationWorkflowData) {
            // After a tip refill, splits all dispensions still due from the current source well
            // into new accumulated transports, each sized to fit one aspiration. These replace the
            // matching commands at the head of the queue.
            Logger.Info("In RecreateTransportListToFullyFillTip");
            // Preconditions: the child must be an AccumulatedFluidTransportWorkflow and its
            // command in execution an AspirateFluidTCmd. If either fails, IsError is raised and
            // the queue is left unchanged.
            var accFluidTransportWorkflow = ChildEventQueueProcessor as AccumulatedFluidTransportWorkflow;
            if (accFluidTransportWorkflow == null) {
                Logger.Error("RecreateTransportListToFullyFillTip called but child workflow is not of type AccumulatedFluidTransportWorkflow.");
                var ex = new RobotErrorNotificationException("RecreateTransportListToFullyFillTip called but child workflow is not of type AccumulatedFluidTransportWorkflow.");
                NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(ex));
                return;
            }
            var aspirateFluidTCmd = accFluidTransportWorkflow.TransportCommandInExecution as AspirateFluidTCmd;
            if (aspirateFluidTCmd == null) {
                Logger.Error("RecreateTransportListToFullyFillTip called but transport command in execution is not of type AspirateFluidTCmd.");
                var ex = new RobotErrorNotificationException("RecreateTransportListToFullyFillTip called but transport command in execution is not of type AspirateFluidTCmd.");
                NotifyEvent(NotificationEvent.IsError, new RobotErrorNotification(ex));
                return;
            }
            var currentSource = aspirateFluidTCmd.SourceWell;

            // Starts with the dispensions still pending in the current workflow. The exact type
            // test excludes subclasses of DispenseFluidTCmd.
            var remainingDispensionCmds = accFluidTransportWorkflow.TransportCommandsToExecute.Where(cmd => 
                cmd.GetType() == typeof (DispenseFluidTCmd)).
                Select(cmd => cmd as DispenseFluidTCmd).ToList();
            Logger.Info("Start finding all dispense fluid commands...");
            Logger.LogList(TransportCommandQueueToExecute, LogLevel.Info);
            var idx = 0;
            // Walks the queue from the front, passing over tip disposals and fetches, and collects
            // the dispensions of accumulated transports that use the same source. It stops at the
            // first other command or other source. If a FetchTipTCmd precedes that command, idx
            // moves back 2, so the tip change before it stays. Example: [Acc(same), Dispose,
            // Fetch, Acc(other)] gives idx 1.
            foreach (var transportCommandToExecute in TransportCommandQueueToExecute) {
                if (transportCommandToExecute is DisposeTipTCmd || transportCommandToExecute is FetchTipTCmd) {
                    continue;
                }
                if (!(transportCommandToExecute is AccumulatedFluidTransportTCmd)) {
                    idx = TransportCommandQueueToExecute.IndexOf(transportCommandToExecute);
                    if (transportCommandToExecute.PreviousTransportCommand is FetchTipTCmd && idx > 1) {
                        idx -= 2;
                    }
                    break;
                }
                var accTransport = transportCommandToExecute as AccumulatedFluidTransportTCmd;
                if (!accTransport.HasSourceWell(currentSource)) {
                    idx = TransportCommandQueueToExecute.IndexOf(transportCommandToExecute);
                    if (transportCommandToExecute.PreviousTransportCommand is FetchTipTCmd && idx > 1) {
                        idx -= 2;
                    }
                    break;
                }
                remainingDispensionCmds.AddRange(accTransport.TransportCommandList.
                    Where(cmd => cmd.GetType() == typeof (DispenseFluidTCmd)).Select(cmd => cmd as DispenseFluidTCmd));
            }
            Logger.InstanceLogger.Info("First non matching transport command index = {0}", idx);

            // Remembered so it can be found again by reference after the recreated commands are
            // inserted.
            var lastNotExecutedTransportCommand = TransportCommandQueueToExecute[idx];

            // Remove the transport commands whose dispensions are recreated below
            this.TransportCommandQueueToExecute.RemoveRange(0, idx);
            // Remove previous transports from first comand
            if (TransportCommandQueueToExecute.Count > 0) {
                // The first remaining command's back link is cleared here; all links are rebuilt
                // at the end.
                TransportCommandQueueToExecute[0].PreviousTransportCommand = null;
            }

            // One aspiration can hold at most the smaller of the loaded tip volume and the pump
            // volume.
            var tip = ExecutionParamHolder.GetInstance().LoadedTip;
            // Calculate maximum volume we want to use to create new sub transport cmds
            var volumeToAspirate = tip.Volume;
            if (ApplicationController.RobotParam.PumpVolume < volumeToAspirate) {
                volumeToAspirate = ApplicationController.RobotParam.PumpVolume;
            }

            var recreatedTransportCommandQueue = new TransportCommandQueue();
            var partTransportCommandQueue = new List<TransportCommandBase>();
            // Template for the new parts: a multidispensing clone with no sub-commands, no parent
            // and no neighbour links.
            var mainAccumulatedTransportCommand = accFluidTransportWorkflow.TransportCommand.Clone() as AccumulatedFluidTransportTCmd;
            mainAccumulatedTransportCommand.IsMultidispensing = true;
            mainAccumulatedTransportCommand.ClearTransportCommandList();
            mainAccumulatedTransportCommand.Parent = null;
            mainAccumulatedTransportCommand.NextTransportCommand = null;
            mainAccumulatedTransportCommand.PreviousTransportCommand = null;

            var partTransportCmdWorkingVolume = 0;
            var partTransportCmdHumanPresentedVolume = 0;
            // Greedy packing in order. A dispensation joins the current part while the part's
            // working volume stays within capacity minus AdditionalAspirationVolume. Otherwise the
            // part is closed, and the dispensation goes back to the front for the next part.
            // Example: capacity 200 and additional 20 give a limit of 180, so 80, 80, 50 make
            // parts [80, 80] and [50].
            while (remainingDispensionCmds.Count > 0) {
                var remainingDispensionCmd = remainingDispensionCmds[0];
                remainingDispensionCmds.RemoveAt(0);

                // The working volume is the volume after rounding to pump steps and decides the
                // packing. The human-presented volume is only summed for the aspiration's
                // displayed volume.
                var workingVolume = remainingDispensionCmd.GetRealDispenseVolumeBasedOnSteps(ApplicationController.RobotParam.PumpResolution);
                var humanPresentedVolume = remainingDispensionCmd.Volume;

                if (partTransportCmdWorkingVolume + workingVolume <= volumeToAspirate - aspirationWorkflowData.AdditionalAspirationVolume) {
                    partTransportCmdWorkingVolume += workingVolume;
                    partTransportCmdHumanPresentedVolume += humanPresentedVolume;
                    partTransportCommandQueue.Add(remainingDispensionCmd);
                } else {
                    // The closed part gets its aspiration and, if enabled, a return of the rest to
                    // the source. A tip change may be appended after it.
                    var accTransportCmd1 = CreateAccumulatedFluidTransportCommandForPartTransportQueue(partTransportCommandQueue,
                        aspirateFluidTCmd, mainAccumulatedTransportCommand, ref partTransportCmdWorkingVolume, ref partTransportCmdHumanPresentedVolume);
                    recreatedTransportCommandQueue.Enqueue(accTransportCmd1);
                    AddReturnFluidTCmdToAccumulatedTCmd(aspirateFluidTCmd, accTransportCmd1);
                    HandleDisposeAndFetchTipCommands(recreatedTransportCommandQueue, aspirateFluidTCmd);                    
                    // Re-add the dispension command that did not fit into the previous part transport
                    remainingDispensionCmds.Insert(0, remainingDispensionCmd);
                }
            }
            // The last, partly filled part is closed the same way.
            if (partTransportCommandQueue.Count > 0) {
                var accTransportCmd1 = CreateAccumulatedFluidTransportCommandForPartTransportQueue(partTransportCommandQueue,
                    aspirateFluidTCmd, mainAccumulatedTransportCommand, ref partTransportCmdWorkingVolume, ref partTransportCmdHumanPresentedVolume);
                recreatedTransportCommandQueue.Enqueue(accTransportCmd1);
                AddReturnFluidTCmdToAccumulatedTCmd(aspirateFluidTCmd, accTransportCmd1);
                HandleDisposeAndFetchTipCommands(recreatedTransportCommandQueue, aspirateFluidTCmd);
            }
            // If the remaining queue already starts with a dispose tip command, drop the trailing tip change of the recreated commands
            var firstTransportCmd = TransportCommandQueueToExecute.FirstOrDefault();
            var transportCmdQCount = recreatedTransportCommandQueue.Count;
            // The check needs at least two recreated entries, the last two being a DisposeTipTCmd
            // followed by a FetchTipTCmd.
            if (firstTransportCmd is DisposeTipTCmd && transportCmdQCount > 1 
                && (recreatedTransportCommandQueue[transportCmdQCount - 1] is FetchTipTCmd)
                && (recreatedTransportCommandQueue[transportCmdQCount - 2] is DisposeTipTCmd)) {
                recreatedTransportCommandQueue.RemoveRange(transportCmdQCount - 2, 2);
            }
            TransportCommandQueueToExecute.InsertRange(0, recreatedTransportCommandQueue);

            // A FetchTipTCmd directly before a final ParkTCmd is removed, so no tip is fetched
            // just before parking.
            if (TransportCommandQueueToExecute.LastOrDefault() is ParkTCmd &&
                TransportCommandQueueToExecute[TransportCommandQueueToExecute.Count - 2] is FetchTipTCmd) {
                TransportCommandQueueToExecute.RemoveAt(TransportCommandQueueToExecute.Count - 2);
            }
            // If the first command after the recreated block is a special command, the
            // FetchTipTCmd directly in front of it is removed.
            if (lastNotExecutedTransportCommand is SpecialCommandTCmdBase) {
                var fetchTipIdx = TransportCommandQueueToExecute.IndexOf(lastNotExecutedTransportCommand);
                if (fetchTipIdx > 0 && TransportCommandQueueToExecute[fetchTipIdx - 1] is FetchTipTCmd) {
                    TransportCommandQueueToExecute.RemoveAt(fetchTipIdx - 1);
                }
            }
            // The neighbour links are rebuilt over the whole edited queue.
            SetupPreviousAndNextCommands(TransportCommandQueueToExecute);
        }

        /// <summary>
        /// Only when the source content allows returning the remaining quantity, a
        /// DispenseAllFluidTCmd is appended. It takes its source and target well, contents and
        /// viscosity from the aspiration, so leftover fluid goes back into the source well.
        /// </summary>
        private void AddReturnFluidTCmdToAccumulatedTCmd(AspirateFluidTCmd aspirateFluidTCmd, AccumulatedFluidTransportTCmd accumulatedFluidTransportTCmd) {
            if (!aspirateFluidTCmd.SourceContent.IsReturnRemainingQuantityEnabled) {
                return;
            }
            var rest = new DispenseAllFluidTCmd(aspirateFluidTCmd.FluidTransport);
            rest.LoadedContent = aspirateFluidTCmd.SourceContent;
            rest.SourceContent = aspirateFluidTCmd.SourceContent;
            rest.SourceWell = aspirateFluidTCmd.SourceWell;
            rest.TargetContent = aspirateFluidTCmd.SourceContent;
            rest.TargetWell = aspirateFluidTCmd.SourceWell;
            rest.Viscosity = aspirateFluidTCmd.Viscosity;
            accumulatedFluidTransportTCmd.AddTransportCommand(rest);
        }

        /// <summary>
        /// A DisposeTipTCmd and FetchTipTCmd pair is added when the project forces tip changes or
        /// the source does not take back leftovers. In the other case the same tip is reused for
        /// the next part. The new fetch copies the volumes of the tip currently loaded.
        /// </summary>
        private void HandleDisposeAndFetchTipCommands(TransportCommandQueue topLevelTransportCommandQueue, AspirateFluidTCmd aspirateFluidTCmd) {
            if (ApplicationController.GetCurrentProject().ShouldForceTipChange || !(aspirateFluidTCmd.SourceContent.IsReturnRemainingQuantityEnabled)) {
                var disposeTipTCmd = new DisposeTipTCmd(aspirateFluidTCmd.FluidTransport);
                topLevelTransportCommandQueue.Enqueue(disposeTipTCmd);
                var fetchTipTCmd = new FetchTipTCmd(aspirateFluidTCmd.FluidTransport);
                fetchTipTCmd.Volume = ExecutionParamHolder.GetInstance().LoadedTip.Volume;
                fetchTipTCmd.HumanReadableVolume = ExecutionParamHolder.GetInstance().LoadedTip.HumanReadableVolume;
                topLevelTransportCommandQueue.Enqueue(fetchTipTCmd);
            }
        }

        /// <summary>
        /// Links each command to its neighbours in list order and clears the outer links of the
        /// first and last command. An empty list is left as it is.
        /// </summary>
        private void SetupPreviousAndNextCommands(List<TransportCommandBase> transportCommands) {
            for (var i = 0; i < transportCommands.Count; i++) {
                if (i > 0) {
                    transportCommands[i - 1].NextTransportCommand = transportCommands[i];
                    transportCommands[i].PreviousTransportCommand = transportCommands[i - 1];
                }
            }
            if (transportCommands.LastOrDefault() != null) {
                transportCommands.LastOrDefault().NextTransportCommand = null;
            }
            if (transportCommands.FirstOrDefault() != null) {
                transportCommands.FirstOrDefault().PreviousTransportCommand = null;
            }
        }

        /// <summary>
        /// Clones the aspiration with the part's accumulated volumes and puts it first in the part.
        /// A clone of the template receives the part. The part list is then cleared and both ref
        /// counters are zeroed, so the caller starts the next part empty.
        /// </summary>
        private static AccumulatedFluidTransportTCmd CreateAccumulatedFluidTransportCommandForPartTransportQueue(List<TransportCommandBase> partTransportCommandQueue,
            AspirateFluidTCmd aspirateFluidTCmd, AccumulatedFluidTransportTCmd accumulatedTransportCmd, ref int alreadyAspiratedWorkingVolume, 
            ref int alreadyAspiratedHumanReadableVolume) {
            var aspiratePartFluidTCmd = aspirateFluidTCmd.Clone() as AspirateFluidTCmd;
            aspiratePartFluidTCmd.IsMultidispensing = true;
            aspiratePartFluidTCmd.WorkingVolume = alreadyAspiratedWorkingVolume;
            aspiratePartFluidTCmd.HumanPresentedVolume = alreadyAspiratedHumanReadableVolume;
            aspiratePartFluidTCmd.NextTransportCommand = null;
            aspiratePartFluidTCmd.PreviousTransportCommand = null;

            partTransportCommandQueue.Insert(0, aspiratePartFluidTCmd);
            var accFluidTransportPartTCmd = accumulatedTransportCmd.Clone() as AccumulatedFluidTransportTCmd;
            accFluidTransportPartTCmd.AddTransportCommandRange(partTransportCommandQueue);
            partTransportCommandQueue.Clear();
            alreadyAspiratedWorkingVolume = 0;
            alreadyAspiratedHumanReadableVolume = 0;
            return accFluidTransportPartTCmd;
        }

        /// <summary>
        /// Plays the warning file five times, 300 ms on and 600 ms off, about 4.5 s in all. Any
        /// failure, such as a missing file, is logged with the file path.
        /// </summary>
        private void PlayProjectFinishedSound() {
            var filePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            try {
                using (var sound = new System.Media.SoundPlayer(filePath + "\\" + "Sounds\\Warning.wav")) {
                    for (var i = 0; i < 5; ++i) {
                        sound.Play();
                        System.Threading.Thread.Sleep(300);
                        sound.Stop();
                        System.Threading.Thread.Sleep(600);
                    }
                }
            } catch (Exception ex) {
                Logger.ErrorException(ex.Message, ex);
                Logger.Error("Soundfile in play: " + filePath + "\\" + "Sounds\\Warning.wav");
            }
        }

        /// <summary>
        /// Sounds are suppressed during continuous project runs.
        /// </summary>
        private void PlaySound(string soundName) {
            if (!_applicationController.IsContinuousProjectRun) {
                // Invoking the calling thread's own dispatcher runs the call at once on this
                // thread, so it is called directly (Mono's dispatcher does not run such an Invoke).
                ApplicationController.PlaySound(soundName);
            }
        }

        /// <summary>
        /// Each skipped dispensation gets a RobotExecutionEvent and a skip message whose extra data
        /// reads "&lt;volume&gt;μl @ &lt;target coordinate&gt;", with the project volume converted
        /// to microlitres.
        /// </summary>
        private void AddMissingSampleDispensionStepsToPostRunReport(Well sourceWell, IEnumerable<DispenseFluidTCmd> unexecutedDispensionCmds) {
            foreach (var fluidTransportCommand in unexecutedDispensionCmds) {
                var runtimeEvent = new RobotExecutionEvent(fluidTransportCommand);
                _applicationController.GetCurrentProject().RegisterExecutionEvent(runtimeEvent);
                var messageEvent = new RobotNotificationSkipDispensionEvent(RobotNotificationCode.SkippedMissingSampleDispension,
                    sourceWell, fluidTransportCommand.TargetWell);
                messageEvent.AdditionalData = Project.ProjectVolumeToMicroLiters(fluidTransportCommand.Volume) + "μl @ " + fluidTransportCommand.TargetWell.Position.FullDisplayCoordinate;
                _applicationController.GetCurrentProject().RegisterExecutionEvent(messageEvent);
            }
        }

        /// <summary>
        /// Reports every transport that will not run: the child workflow's command in execution (if
        /// it did not finish), its pending commands, and every queued command, with accumulated
        /// transports split into their sub-commands. Virtual runs report nothing. Exceptions are
        /// logged and rethrown, so IsStopped turns them into IsError.
        /// </summary>
        private void HandleNonPipettedSamplesAndMixesIntoTargetReactions() {
            try {
                if (ExecutionParamHolder.GetInstance().IsVirtualMode) {
                    return;
                }
                // Adding AccumulatedTransport as unexecuted to post run result if applicable
                if (ChildEventQueueProcessor is AccumulatedFluidTransportWorkflow) {
                    var accumulatedFluidTransportWorkflow = ChildEventQueueProcessor as AccumulatedFluidTransportWorkflow;
                    if (!accumulatedFluidTransportWorkflow.ExecutedTransportCommands.Contains(accumulatedFluidTransportWorkflow.TransportCommandInExecution)) {
                        RegisterTransportAsNonExecuted(accumulatedFluidTransportWorkflow.TransportCommandInExecution);
                    }
                    foreach (var transportCmd in accumulatedFluidTransportWorkflow.TransportCommandsToExecute) {
                        RegisterTransportAsNonExecuted(transportCmd);
                    }
                }
                // Add remaining transports to post run result if applicable
                foreach (TransportCommandBase transportCommand in _transportCommandQueueToExecute) {
                    if (transportCommand is AccumulatedFluidTransportTCmd) {
                        foreach (var accTransportCmd in ((AccumulatedFluidTransportTCmd)transportCommand).TransportCommandList) {
                            RegisterTransportAsNonExecuted(accTransportCmd);
                        }
                    } else {
                        RegisterTransportAsNonExecuted(transportCommand);
                    }
                }
            } catch (Exception ex) {
                Logger.ErrorException(ex.Message, ex);
                throw;
            }
        }

        private void RegisterTransportAsNonExecuted(TransportCommandBase transportCommand) {
            try {
                // Tip handling, parking and dispense-all returns are not reported, and a null
                // command is skipped. Every other command gets an execution event and is marked as
                // not executed in the project.
                if (transportCommand is ParkTCmd || transportCommand is FetchTipTCmd || transportCommand is DisposeTipTCmd ||
                    transportCommand is DispenseAllFluidTCmd || transportCommand == null) {
                        return;
                }
                var robotEvent = new RobotExecutionEvent(transportCommand);
                _applicationController.GetCurrentProject().RegisterExecutionEvent(robotEvent);
                transportCommand.RegisterAsNotExecuted(_applicationController.GetCurrentProject());
            } catch (Exception ex) {
                Logger.ErrorException(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Stores one timing sample for the transport's key; virtual runs are not recorded. The key
        /// also depends on whether level sensing is on. When 200 samples exist, the oldest 100 are
        /// dropped before adding, leaving 101. The average uses integer division: [100, 200, 300]
        /// gives 200, and [100, 101] gives 100.
        /// </summary>
        private void RegisterTransportRunTimeInformation(TransportRunTimeInformation runTimeInfo) {
            if (ExecutionParamHolder.GetInstance().IsVirtualMode) {
                return;
            }
            var key = runTimeInfo.TransportCommand.GetRunTimeEstimationKey(_applicationController.ShouldDoLevelsensing);
            if (!_transportRunTimeEstimation.ContainsKey(key)) {
                _transportRunTimeEstimation.Add(key, new SerializableDictionary<string, List<int>>());
            }
            if (!_transportRunTimeEstimation[key].ContainsKey("avg")) {
                _transportRunTimeEstimation[key].Add("avg", new List<int>());
                _transportRunTimeEstimation[key]["avg"].Add(0);
            }
            if (!_transportRunTimeEstimation[key].ContainsKey("values")) {
                _transportRunTimeEstimation[key].Add("values", new List<int>());
            }
            if (_transportRunTimeEstimation[key]["values"].Count() >= 200) {
                _transportRunTimeEstimation[key]["values"].RemoveRange(0, 100);
            }
            _transportRunTimeEstimation[key]["values"].Add(runTimeInfo.ExecutionTimeMs);
            _transportRunTimeEstimation[key]["avg"][0] = _transportRunTimeEstimation[key]["values"].Sum() /
                                                         _transportRunTimeEstimation[key]["values"].Count();
        }

        private void LogTransportDurations() {
            Logger.Info("Information about transport execution runtime (ms):");
            Logger.Info("==============================================");
            Logger.Info("");
            // Each key is expected to carry an "avg" entry as built by
            // RegisterTransportRunTimeInformation.
            foreach (var transportKey in _transportRunTimeEstimation.Keys) {
                var avg = _transportRunTimeEstimation[transportKey]["avg"][0];
                Logger.Info(transportKey + ": avg (" + avg + ")");
            }
        }

        /// <summary>
        /// MEF calls this once all imports are set. It initialises the base processor with no
        /// parent and no command, subscribes to status notifications for saving the statistics, and
        /// loads RuntimeEstimationInfo.xml if it exists, replacing the empty dictionary.
        /// </summary>
        public void OnImportsSatisfied() {
            Init(null, _applicationController, null, _robotApi);
            ApplicationController.NotifyStatusEvent += NotifyStatusEventHandler;

            var filePath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            filePath = Path.Combine(filePath, BrandingService.Branding.RepositoryDir);
            filePath = Path.Combine(filePath, "RuntimeEstimationInfo.xml");
            if (File.Exists(filePath)) {
                var xs = new XmlSerializer(typeof (SerializableDictionary<string, SerializableDictionary<string, List<int>>>));
                using (var reader = new StreamReader(filePath)) {
                    _transportRunTimeEstimation = xs.Deserialize(reader) as SerializableDictionary<string, SerializableDictionary<string, List<int>>>;
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Changes source and target well on a list of transport objects.
        /// </summary>
        /// <param name="startTransport">The transport to start with.</param>
        /// <param name="emptyWell">The empty well.</param>
        /// <param name="nextWell">The next well.</param>
        public void SwitchWells(TransportCommandBase startTransport, Well emptyWell, Well nextWell) {
            // Starting at startTransport's index and going to the end of the queue, accumulated
            // transports switch emptyWell to nextWell, and mixing commands on emptyWell are moved
            // to nextWell. Commands before startTransport are not changed.
            var currentIndex = TransportCommandQueueToExecute.IndexOf(startTransport);
            for (var i = currentIndex; i < TransportCommandQueueToExecute.Count; i++) {
                if (TransportCommandQueueToExecute.ElementAt(i) is AccumulatedFluidTransportTCmd) {
                    (TransportCommandQueueToExecute.ElementAt(i) as AccumulatedFluidTransportTCmd).SwitchWells(null, emptyWell, nextWell);
                } else if (TransportCommandQueueToExecute.ElementAt(i) is PerformMixingTCmd) {
                    var performMixingTCmd = TransportCommandQueueToExecute.ElementAt(i) as PerformMixingTCmd;
                    if (performMixingTCmd.WellToMix == emptyWell) {
                        performMixingTCmd.WellToMix = nextWell;
                    }
                }
            }
        }

        /// <summary>
        /// Check if tip is already filled with enough volume for the remaining source well fluid transports.
        /// </summary>
        /// <param name="sourceWell">The source well which we want to aspirate from.</param>
        /// <param name="volumeToAspirate">The human presented (!) volume we want to aspirate.</param>
        /// <param name="wellVolumeLeftToAspirate">The human presented volume that is left in the source well.</param>
        public bool IsTipCompletelyFilledForRemainingTransports(Well sourceWell, int volumeToAspirate, int wellVolumeLeftToAspirate) {
            // Capacity is the smaller of tip and pump volume, minus the tip's instant-dispension
            // and reserve extras, and at most what the well has left minus the same extras. The
            // connected remaining dispensions are summed in order until the next would exceed it.
            // The result is false only when volumeToAspirate is more than 10000 below that sum.
            var tip = ExecutionParamHolder.GetInstance().LoadedTip;
            var maxAspirationVolume = 0;
            // If no tip is attached return true. There will be an attempt to fetch a new tip and the TransportCommandList will be recreated.
            if (tip != null) {
                maxAspirationVolume = tip.Volume;
            } else {
                // With no tip loaded the answer is true, so no recreation starts here.
                return true;
            }
            if (ApplicationController.RobotParam.PumpVolume < maxAspirationVolume) {
                maxAspirationVolume = ApplicationController.RobotParam.PumpVolume;
            }
            var remainingDispensionVolume = 0;
            maxAspirationVolume -= tip.AdditionalVolumeInstantDispension + tip.AdditionalVolumeReserve;
            var wellVolumeLeftToAspirateWithAdditionalVolumes = wellVolumeLeftToAspirate;
            wellVolumeLeftToAspirateWithAdditionalVolumes -= tip.AdditionalVolumeInstantDispension + tip.AdditionalVolumeReserve;
            if (wellVolumeLeftToAspirateWithAdditionalVolumes < maxAspirationVolume) {
                maxAspirationVolume = wellVolumeLeftToAspirateWithAdditionalVolumes;
            }
            // Example: tip 1000, pump 5000 and extras 50 + 50 give 900. A well with 700 left gives
            // 600. Dispensions 250, 250, 250 sum to 500, since the third would reach 750.
            foreach (var remainingDispension in GetConnectedRemainingDispensionCommandsForSource(sourceWell)) {
                if (remainingDispensionVolume +
                    remainingDispension.GetRealDispenseVolumeBasedOnSteps(_applicationController.RobotParam.PumpResolution) > maxAspirationVolume) {
                    break;
                }
                remainingDispensionVolume += remainingDispension.GetRealDispenseVolumeBasedOnSteps(_applicationController.RobotParam.PumpResolution);
            }
            if (volumeToAspirate < remainingDispensionVolume - 10000) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the synchronous flag, lets the base class and then the child dispense everything,
        /// and moves the robot to its reference position. Events queued meanwhile are then
        /// discarded, so none of them runs after the robot has been parked.
        /// </summary>
        public override void IsDispenseAllAndMoveToHomePosition() {
            _isProcessingSynchronousCommands = true;
            ApplicationController.InvalidateRequerySuggested();
            base.IsDispenseAllAndMoveToHomePosition();
            if (ChildEventQueueProcessor != null) {
                ChildEventQueueProcessor.IsDispenseAllAndMoveToHomePosition();
            }
            var moveToReferencePositionJob = new MoveToReferencePositionJob();
            moveToReferencePositionJob.Init(ApplicationController, RobotApi);
            moveToReferencePositionJob.Execute();
            EventQueue.Clear();
            _isProcessingSynchronousCommands = false;
            ApplicationController.InvalidateRequerySuggested();
        }

        public bool IsProcessingSynchronousCommands {
            get { return _isProcessingSynchronousCommands; }
        }

        /// <summary>
        /// A read-only copy of the queue as it is now; later changes to the queue do not show in
        /// it.
        /// </summary>
        public ReadOnlyCollection<TransportCommandBase> UnexecutedTransportCommands {
            get {
                return _transportCommandQueueToExecute.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Get remaining fluid transports possible to execute for a specific source well.
        /// </summary>
        /// <param name="sourceWell">The source well to use for filtering.</param>
        /// <returns>Accumulate sum of all remaining dispension volumes.</returns>
        public int GetConnectedRemainingDispensionVolumeForSource(Well sourceWell) {
            // Sum of the pump-step-rounded volumes of the dispensions that
            // GetConnectedRemainingDispensionCommandsForSource returns.
            return GetConnectedRemainingDispensionCommandsForSource(sourceWell).Select<DispenseFluidTCmd, int>(
                cmd => cmd.GetRealDispenseVolumeBasedOnSteps(_applicationController.RobotParam.PumpResolution)).Sum();
        }

        /// <summary>
        /// Get fluid transports along with the current fluid transport possible to execute for a specific source well.
        /// </summary>
        /// <param name="sourceWell">The source well to use for filtering.</param>
        /// <returns>The remaining dispension commands for the source well.</returns>
        public ReadOnlyCollection<DispenseFluidTCmd> GetConnectedRemainingDispensionCommandsForSource(Well sourceWell) {
            // The current workflow's pending dispensions come first if it uses this source. Queued
            // accumulated transports follow from the front while they share the source. The scan
            // stops at the first accumulated transport with another source or at a special
            // command. Example: [Dispose, Fetch, Acc(src), Wait, Acc(src)] yields only the first
            // Acc's dispensions.
            var enabledTransports = new List<DispenseFluidTCmd>();
            var currentTransport = ChildEventQueueProcessor as AccumulatedFluidTransportWorkflow;
            if (currentTransport != null && currentTransport.SourceWell == sourceWell) {
                enabledTransports.AddRange(currentTransport.TransportCommandsToExecute.Where(cmd => cmd is DispenseFluidTCmd).Select(cmd => (cmd as DispenseFluidTCmd)).ToList());
            }
            foreach (TransportCommandBase transportCmd in _transportCommandQueueToExecute) {
                var accFluidTransportTCmd = transportCmd as AccumulatedFluidTransportTCmd;
                if (accFluidTransportTCmd != null) {
                    if (accFluidTransportTCmd.HasSourceWell(sourceWell)) {
                        enabledTransports.AddRange(accFluidTransportTCmd.TransportCommandList.Where(cmd => cmd is DispenseFluidTCmd).Select(cmd => (cmd as DispenseFluidTCmd)).ToList());
                    } else {
                        break;
                    }
                }
                if (transportCmd is SpecialCommandTCmdBase) {
                    break;
                }
            }
            return enabledTransports.AsReadOnly();
        }

        public State ExecutionHandlerState {
            get { return CurrentState; }
        }

        public SerializableDictionary<string, SerializableDictionary<string, List<int>>> TransportRuntimeEstimationInfo {
            get { return _transportRunTimeEstimation; }
        }

        public TransportCommandQueue TransportCommandQueueToExecute {
            get { return _transportCommandQueueToExecute; }
        }

        public TransportCommandBase CurrentTransportCommand {
            get { return _currentTransportCommand; }
        }

        /// <summary>
        /// Estimated milliseconds left: 0 before any queue exists. Otherwise it sums the current
        /// work (the accumulated workflow's remaining transports, or the current command) and every
        /// queued command, each estimated from the level-sensing setting and the stored statistics.
        /// </summary>
        public int RemainingRunTime {
            get {
                var transportsRemaining = new List<TransportCommandBase>();
                if (TransportCommandQueueToExecute == null) {
                    return 0;
                }
                if (CurrentTransportCommand != null) {
                    if (ChildEventQueueProcessor is AccumulatedFluidTransportWorkflow) {
                        transportsRemaining.AddRange((ChildEventQueueProcessor as AccumulatedFluidTransportWorkflow).RemainingTransports);
                    } else {
                        transportsRemaining.Add(CurrentTransportCommand);
                    }
                }
                transportsRemaining.AddRange(TransportCommandQueueToExecute.GetRange(0, TransportCommandQueueToExecute.Count));
                return transportsRemaining.Sum(tc => tc.GetExecutionTimeMs(ApplicationController.ShouldDoLevelsensing, _transportRunTimeEstimation));
            }
        }

        /// <summary>
        /// Extends the base states with the two UV program states, using the same int-constant
        /// pattern as the base State class so that both can appear in switch and comparison code.
        /// </summary>
        public class RobotExecutionHandlerState : State {
            /// <summary>
            /// Constant class providing the enumberation as constants. Needed as C# does not support
            /// inheritance of enumerations.
            /// </summary>
            public class RobotExecutionHandlerStateEnum : Enum {
                public const int ExecutingUvProgram = 1;
                public const int StoppingUvProgram = 2;
            }

            protected RobotExecutionHandlerState(int value, string name)
                : base(value, name) {
            }

            /// <summary>
            /// Shared static instances; the handler compares CurrentState against these fields.
            /// </summary>
            public static readonly RobotExecutionHandlerState ExecutingUvProgram = new RobotExecutionHandlerState(RobotExecutionHandlerStateEnum.ExecutingUvProgram, "ExecutingUVProgram");
            public static readonly RobotExecutionHandlerState StoppingUvProgram = new RobotExecutionHandlerState(RobotExecutionHandlerStateEnum.StoppingUvProgram, "StoppingUvProgram");
        }
    }
}
