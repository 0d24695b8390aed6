/*
 * Tests the robot's workflows and jobs against the simulator, started the way the handler and the
 * jobs start them. Single jobs run synchronously through Run, which calls Init and then Execute. A
 * transport command's workflow runs through Execute, which takes the workflow from the factory,
 * hands it a Parent listener and waits for its first answer. Handler-driven cases post an event or
 * start a whole run and then poll for the outcome. Most tests fetch a tip first, because the
 * loaded tip is shared through the ExecutionParamHolder singleton and the simulator.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.DeviceService;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotExecution;
using Draviza.Piro.RobotService.RobotExecution.Interfaces;
using Draviza.Piro.RobotService.RobotExecution.SequentialWorkflows.Jobs;
using Xunit;

namespace Draviza.Piro.RobotService.Tests
{
    /// <summary>
    /// The workflows and jobs on the simulated robot, started as the handler and the jobs start
    /// them: mixing, tip disposal, a transport of unknown volume, moving home, the UV program.
    /// </summary>
    public class WorkflowTests : RobotTestBase
    {
        [Fact]
        public void AMixInAWellOfUnknownLevel_SensesTheLevel_ThenMixes()
        {
            // The mixing workflow needs a tip on the head.
            Run(new FetchTipJob { TipVolume = 180000 });
            Well well = WellAt(4);
            var mixing = new PerformMixingTCmd(new FluidTransport()) { WellToMix = well, CountMixing = 3 };

            // The well is passed as the event data; its level is unknown, so the workflow has to
            // sense it before it mixes.
            Assert.Equal(NotificationEvent.IsExecuted, Execute(mixing, well));
            // Only these three jobs are kept, so moves and other jobs do not affect the check,
            // while the order of the three is checked.
            Assert.Equal(new[] { Job.LevelSensing, Job.Mix, Job.CleanTip },
                Simulator.ExecutedJobs.Where(job => job == Job.LevelSensing || job == Job.Mix || job == Job.CleanTip).ToArray());
            Assert.Contains(_project.RobotExecutionEvents.OfType<RobotExecutionEvent>(), e => e.TransportCommand == mixing);
        }

        [Fact]
        public void DisposingATip_DropsItIntoTheWasteBox()
        {
            Run(new FetchTipJob { TipVolume = 180000 });

            // Fetching a tip before disposing it means the robot has a tip to drop.
            Run(new DisposeTipJob());

            Assert.False(RobotApi.IsTipLoaded());
            // Both the robot and the singleton must forget the tip; a stale LoadedTip would
            // mislead later jobs.
            Assert.Null(ExecutionParamHolder.GetInstance().LoadedTip);
            // Single throws unless the waste area holds exactly one waste box.
            var wasteBox = _project.FindFunctionalArea<WasteArea>().Positions.Select(p => p.Allocation).OfType<WasteBox>().Single();
            // Only the X axis is compared with the waste box's position.
            Assert.Equal(wasteBox.Position.RobotCoordinates.X, RobotApi.GetCurrentXAxisPosition());
        }

        [Fact]
        public void AnUnknownVolume_IsSensedAndTransported_AndTooLittleFluidIsSkipped()
        {
            Run(new FetchTipJob { TipVolume = 180000 });
            Well source = WellAt(0);
            // The two points map height linearly to volume: height 10000 gives 100000, so height
            // 5000 gives 50000.
            source.Characteristic.CreateCharacteristicPoint(0, 0);
            source.Characteristic.CreateCharacteristicPoint(10000, 100000);
            // The fluid stands 5 mm above the well's bottom: 50 µl.
            Simulator.FluidLevelZ = source.GetRobotLowerEdgeCoordinatesForTip(ExecutionParamHolder.GetInstance().LoadedTip, 5000).Z;

            // No data is passed, since the command carries its own source and target wells.
            Assert.Equal(NotificationEvent.IsExecuted, Execute(UnknownVolumeTransport(source), null));
            // What was found, and 5 µl more, is carried in one portion.
            var executed = _project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Select(e => e.TransportCommand).ToList();
            // 50000 sensed plus 5000 gives 55000; Single also fails if the volume was split into
            // more than one aspiration.
            Assert.Equal(55000, executed.OfType<AspirateFluidTCmd>().Single().WorkingVolume);
            Assert.Equal(55000, executed.OfType<DispenseFluidTCmd>().Single().Volume);

            // With skipping on, an empty well is logged as skipped instead of failing the command.
            _project.ShouldSkipMissingSamples = true;
            // A fluid level of 0 means the sensing finds nothing in the well.
            Simulator.FluidLevelZ = 0;
            Assert.Equal(NotificationEvent.IsExecuted, Execute(UnknownVolumeTransport(source), null));
            // Single holds because the first, successful transport raised no skip event.
            Assert.Single(_project.RobotExecutionEvents.OfType<RobotNotificationSkipAspirationEvent>());
        }

        [Fact]
        public void AdjustingATip_KeepsTheRacksDelta_AndExchangesTheTipThatTouchedTheRack()
        {
            Run(new FetchTipJob { TipVolume = 180000 });
            Tip measuredTip = ExecutionParamHolder.GetInstance().LoadedTip;
            var tipRack = (TipPlate)measuredTip.Position.Plate;
            // Gives the rack adjustment coordinates, which the adjustment measures the tip
            // against.
            tipRack.CreateTipAdjustmentCoordinates(-1000, 0, 115400);

            var adjustTipJob = new AdjustTipJob();
            // No parent listener is given, because DoTipAdjustment is called directly rather than
            // through the workflow's event queue.
            adjustTipJob.Init(null, _controller, new FetchTipTCmd(new FluidTransport()) { Volume = 180000 }, RobotApi);
            adjustTipJob.DoTipAdjustment();

            Assert.True(tipRack.IsAdjusted);
            // The simulated tip reaches the lowest point sensed, 5 mm below where it was expected.
            Assert.Equal(5000, tipRack.TipAdjustmentDeltaZ);
            // A different LoadedTip shows that the tip that touched the rack was exchanged for a
            // new one.
            Assert.NotSame(measuredTip, ExecutionParamHolder.GetInstance().LoadedTip);
            Assert.True(RobotApi.IsTipLoaded());
        }

        [Fact]
        public void MovingHome_RaisesTheHead_AndGoesToTheReferencePosition()
        {
            _controller.RobotParam.ReferencePosition = new Coordinates3D(1000, 2000, 150000);

            Run(new MoveToReferencePositionJob());

            // Joining all three axes into one string shows every coordinate in a single failure
            // message.
            Assert.Equal("1000 2000 150000", RobotApi.GetCurrentXAxisPosition() + " " + RobotApi.GetCurrentYAxisPosition() + " " + RobotApi.GetCurrentZAxisPosition());
        }

        [Fact]
        public void TheUvProgram_MovesTheHeadWithTheLampOn_AndEndsWithTheLampOff()
        {
            // A duration of 0 lets the program finish within the test.
            _project.Robot.UVProgramDuration = 0;

            // The program runs on the handler's side, so the test waits for its status
            // notification.
            Handler.NotifyEvent(NotificationEvent.IsResumeUvProgram);

            Assert.True(WaitFor(StatusNotification.UvDeactivation), "The UV program did not end.");
            Assert.False(RobotApi.IsUVLampOn());
            // The start position and nine steps on the timer.
            Assert.True(Simulator.ExecutedJobs.Count(job => job == Job.MoveToPosition) >= 10);
        }

        [Fact]
        public void TheUvProgram_WhoseTimedMoveFails_EndsWithTheLampOff()
        {
            _project.Robot.UVProgramDuration = 0;
            int moves = 0;
            // Counts the moves as they start and sets the simulator's job error when the second
            // move starts, which is the first move on the timer.
            Simulator.JobStarting = job =>
            {
                if (job == Job.MoveToPosition && ++moves == 2)
                    Simulator.NextJobError = DeviceErrorCode.XAxisPositionNotReached;
            };

            Handler.NotifyEvent(NotificationEvent.IsResumeUvProgram);

            var stopwatch = Stopwatch.StartNew();
            // Waits until the failing move has been reached and the lamp is off, giving up after
            // 10 seconds so that the assert reports a hang.
            while ((moves < 2 || RobotApi.IsUVLampOn()) && stopwatch.ElapsedMilliseconds < 10000)
                Thread.Sleep(20);
            Assert.False(RobotApi.IsUVLampOn());
        }

        [Fact]
        public void ASourceWellOfKnownVolume_HasTheHandlerRecreateTheList_ToFillTheTipForItsNextTransports()
        {
            // The mix goes into the reaction by two transports, multidispensing; its well holds 100 µl.
            _project.IsMultidispensing = true;
            // A second component of 10000 of the mix gives the reaction its second transport.
            TestDeck.AddComponent(_reaction, new ReactionComponent { Volume = 10000 }, _mix);
            WellAt(4).RemainingVolume = 100000;

            StartRun();

            WaitForRunEnd();
            // One aspiration of the mix, instead of 30 µl and 20 µl, serves all four dispensions.
            var executed = _project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Select(e => e.TransportCommand).ToList();
            // Four dispensions of 15000, 15000, 10000 and 10000 add up to 50000, all served by a
            // single aspiration of the mix.
            Assert.Equal(50000, executed.OfType<AspirateFluidTCmd>().Single(a => a.SourceContent == _mix).WorkingVolume);
            Assert.Equal(new[] { 15000, 15000, 10000, 10000 },
                executed.OfType<DispenseFluidTCmd>().Where(d => d.SourceContent == _mix && d.TargetContent != _mix).Select(d => d.Volume));
        }

        private Well WellAt(int index)
        {
            // The cast fails if the position holds something other than a well.
            return (Well)_plate.Positions[index].Allocation;
        }

        private PerformUnknownVolumeFluidTransportTCmd UnknownVolumeTransport(Well source)
        {
            return new PerformUnknownVolumeFluidTransportTCmd(new FluidTransport()) { SourceWell = source, TargetWell = WellAt(6) };
        }

        private void Run(IRobotJob job)
        {
            // Init must come before Execute; the job runs on the test's thread.
            job.Init(_controller, RobotApi);
            job.Execute();
        }

        /// <summary>
        /// Starts the command's workflow as the handler does and gives what it reports back.
        /// </summary>
        private NotificationEvent Execute(TransportCommandBase command, object data)
        {
            var parent = new Parent();
            // The factory picks the workflow class by the command's type.
            StateEventQueueProcessorBase workflow = JobWorkflowFactory.GetWorkflowForTransportCommand(command);
            workflow.Init(parent, _controller, command, RobotApi);
            workflow.NotifyEvent(NotificationEvent.IsExecute, data);
            EventCommand answer;
            // Waits up to 10 seconds and returns only the first event; any later events remain in
            // the collection.
            Assert.True(parent.Events.TryTake(out answer, 10000), "The workflow did not answer.");
            // Disposing after the answer ends the workflow so that it does not outlive the test.
            workflow.NotifyDispose();
            return answer.NotificationEvent;
        }

        /// <summary>
        /// Collects every event the workflow sends to its parent; synchronous events and the other
        /// calls are ignored.
        /// </summary>
        private class Parent : IEventListener
        {
            /// <summary>
            /// A BlockingCollection lets Execute wait for an event with a timeout.
            /// </summary>
            public readonly BlockingCollection<EventCommand> Events = new BlockingCollection<EventCommand>();

            public void NotifyEvent(EventCommand eventCommand) { Events.Add(eventCommand); }

            public void NotifyEvent(NotificationEvent notificationEvent, object data) { NotifyEvent(new EventCommand(notificationEvent, data)); }

            public void NotifyEvent(NotificationEvent notificationEvent) { NotifyEvent(new EventCommand(notificationEvent)); }

            public void NotifySyncEvent(EventCommand eventCommand) { }

            public void NotifyDispose() { }

            public void IsDispenseAllAndMoveToHomePosition() { }
        }
    }
}
