/*
 * Exchanges the loaded tip in two steps, one child at a time. IsExecute notes the tip's volume and
 * starts a DisposeTipWorkflow. The first IsExecuted, while DisposingTip, starts a FetchTipWorkflow
 * for that volume. The second IsExecuted finishes and notifies the parent. Each child gets a new
 * command for the same FluidTransport.
 */
using System;
using Draviza.Piro.Domain;
using Draviza.Piro.RobotService.PathFinder;

namespace Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows
{
    /// <summary>
    /// Exchanges the loaded tip: a DisposeTipWorkflow drops it, then a FetchTipWorkflow fetches a
    /// tip of the same volume. The parent gets IsExecuted once the new tip is loaded.
    /// </summary>
    public class DisposeAndFetchTipWorkflow : StateEventQueueProcessorBase
    {
        /// <summary>
        /// Read before the disposal starts; 0 when no tip is loaded.
        /// </summary>
        private int _tipVolume;

        protected override void HandleStateTransition(EventCommand eventCommand)
        {
            switch ((int)eventCommand.NotificationEvent)
            {
                case NotificationEvent.Enum.IsExecute:
                    Tip loadedTip = ExecutionParamHolder.GetInstance().LoadedTip;
                    _tipVolume = loadedTip != null ? loadedTip.Volume : 0;
                    SwitchState(DisposeAndFetchTipState.DisposingTip);
                    StartChild(new DisposeTipWorkflow(), new DisposeTipTCmd(TransportCommand.FluidTransport));
                    break;

                case NotificationEvent.Enum.IsExecuted:
                    DisposeChildProcessor();
                    // The state shows which child just finished: while DisposingTip it was the
                    // disposal, otherwise the fetch.
                    if (CurrentState == DisposeAndFetchTipState.DisposingTip)
                    {
                        SwitchState(DisposeAndFetchTipState.FetchingTip);
                        StartChild(new FetchTipWorkflow(), new FetchTipTCmd(TransportCommand.FluidTransport) { Volume = _tipVolume });
                        break;
                    }
                    SwitchState(State.Finished);
                    ParentListener.NotifyEvent(NotificationEvent.IsExecuted);
                    break;

                default:
                    HandleDefaultEvent(eventCommand);
                    break;
            }
        }

        /// <summary>
        /// Setting the child before Init and the start event keeps it in ChildEventQueueProcessor,
        /// so the next IsExecuted can dispose it.
        /// </summary>
        private void StartChild(StateEventQueueProcessorBase child, TransportCommandBase transportCommand)
        {
            ChildEventQueueProcessor = child;
            child.Init(this, ApplicationController, transportCommand, RobotApi);
            child.NotifyEvent(NotificationEvent.IsExecute);
        }

        /// <summary>
        /// The two steps of the exchange, each an extra State; their int values are used alongside
        /// those of State.
        /// </summary>
        public class DisposeAndFetchTipState : State
        {
            public class DisposeAndFetchTipEnum : State.Enum
            {
                public const int DisposingTip = 1;
                public const int FetchingTip = 2;
            }

            protected DisposeAndFetchTipState(int value, String name) : base(value, name)
            {
            }

            public static readonly DisposeAndFetchTipState DisposingTip = new DisposeAndFetchTipState(DisposeAndFetchTipEnum.DisposingTip, "DisposingTip");
            public static readonly DisposeAndFetchTipState FetchingTip = new DisposeAndFetchTipState(DisposeAndFetchTipEnum.FetchingTip, "FetchingTip");
        }
    }
}
