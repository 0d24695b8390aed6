using System.Linq;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.DeviceService;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotExecution;
using Xunit;

namespace Draviza.Piro.RobotService.Tests
{
    /// <summary>
    /// Runs of the project through the robot command service and the RobotExecutionHandler, on
    /// the simulated robot and without one.
    /// </summary>
    public class RunTests : RobotTestBase
    {
        [Fact]
        public void ARunOnTheSimulatedRobot_ExecutesEveryCommandInOrder_AndEndsIdle()
        {
            StartRun();

            WaitForRunEnd();
            // Each aspiration and dispension is recorded as executed, in the order of the robot
            // commands: each sample with a tip of its own, then the mix made, mixed and carried.
            Assert.Equal(new[]
            {
                "Aspirate Sample 1", "Dispense Reaction 1", "Aspirate Sample 2", "Dispense Reaction 1",
                "Aspirate Reagent 1", "Dispense Mix 1", "Aspirate Mix 1", "Dispense Reaction 1", "Aspirate Mix 1", "Dispense Reaction 1"
            }, _project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Select(e => Describe(e.TransportCommand)).Where(d => d != null));
            Assert.Empty(_project.RobotExecutionEvents.OfType<RobotExecutionError>());
            Assert.Empty(Handler.UnexecutedTransportCommands);
            Assert.False(RobotApi.IsTipLoaded());
            Assert.Equal(RobotState.Idle, _controller.RobotState);
        }

        [Fact]
        public void ADeviceErrorDuringARun_IsRecordedWithItsToken_AndStopsTheRun()
        {
            Simulator.NextJobError = DeviceErrorCode.TipLost;

            StartRun();

            WaitForRunEnd();
            Assert.Equal(RobotExecutionToken.TipLost, _project.RobotExecutionEvents.OfType<RobotExecutionError>().Single().ErrorToken);
            // The first command failed: all five dispensions are recorded as not executed.
            Assert.Equal(5, _project.RobotExecutionEvents.OfType<RobotNotificationSkipDispensionEvent>().Count());
            Assert.Equal(Job.MoveToReference, Simulator.ExecutedJobs.Last());
        }

        [Fact]
        public void ARunWithAMissingSample_SkipsItsDispension_AndGoesOnToTheEnd()
        {
            // The first sample's well holds nothing: the robot finds no fluid as it aspirates.
            Simulator.JobStarting = job =>
            {
                if (job == Job.AspirateFluid)
                {
                    Simulator.JobStarting = null;
                    Simulator.NextJobError = DeviceErrorCode.LevelsensingNoFluidDetected;
                }
            };

            StartRun();

            WaitForRunEnd();
            Assert.Single(_project.RobotExecutionEvents.OfType<RobotNotificationSkipDispensionEvent>(),
                e => e.RobotNotificationCode == RobotNotificationCode.SkippedMissingSampleDispension);
            // The run goes on with the next sample and the mix.
            Assert.Equal(new[] { "Aspirate Sample 2", "Aspirate Reagent 1", "Aspirate Mix 1", "Aspirate Mix 1" },
                _project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Select(e => e.TransportCommand).OfType<AspirateFluidTCmd>().Select(Describe));
            Assert.Empty(_project.RobotExecutionEvents.OfType<RobotExecutionError>());
        }

        [Fact]
        public void AStorageOfTheSamples_TakesWhatTheLevelSensingFinds()
        {
            // A storage of the sample group in B3, B4, as StorageComponentCreateUCmd makes it: no
            // volume set. Each sample well holds 100 µl over 10 mm.
            StorageArea storageArea = TestDeck.CreateArea<StorageArea>(_project, _plate, 8, 9);
            TestDeck.AddComponent(TestDeck.CreateDefinition(storageArea, new StorageDefinition(), "Storage 1"), new StorageComponent(), _samples);
            storageArea.RearrangePositions(null);
            foreach (Content sample in _samples.ContentList)
            {
                sample.Well.Characteristic.CreateCharacteristicPoint(0, 0);
                sample.Well.Characteristic.CreateCharacteristicPoint(10000, 100000);
            }

            StartRun();

            WaitForRunEnd();
            // What was found, and 8% more, goes into the storage well of each sample.
            var intoStorage = _project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Select(e => e.TransportCommand)
                .OfType<DispenseFluidTCmd>().Where(d => d.TargetContent.GetType() == typeof(StorageContent)).ToList();
            Assert.Equal(_samples.ContentList, intoStorage.Select(d => d.SourceContent));
            Assert.Equal(_samples.ContentList, intoStorage.Select(d => ((StorageContent)d.TargetContent).SampleContent));
            Assert.All(intoStorage, d => Assert.Equal(108000, d.Volume));
        }

        [Fact]
        public void ARunHeldAtAUserConfirmation_GoesOnWhenPausedAndResumed()
        {
            // The run holds at the wait for the user's confirmation while the robot is paused.
            _project.IsTransportListManuallySorted = true;
            FluidTransport sampleIntoReaction = _project.FindFluidTransportsForSource(_samples).Single();
            _project.ManualFluidTransportRepository.Init(new FluidTransport[] { new SpecialFluidTransportWaitCommand { ShouldWaitOnUserConfirmation = true }, sampleIntoReaction });
            _controller.NotifyStatusEvent += (sender, e) =>
            {
                if (e.StatusNotification == StatusNotification.WaitingForManualConfiramation)
                    _controller.RobotState = RobotState.Paused;
            };

            StartRun();
            Assert.True(WaitFor(StatusNotification.WaitingForManualConfiramation));
            Handler.NotifyEvent(NotificationEvent.IsPause);
            Handler.NotifyEvent(NotificationEvent.IsResume);

            WaitForRunEnd();
            Assert.Equal(2, _project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Count(e => e.TransportCommand is DispenseFluidTCmd));
        }

        [Fact]
        public void ARunStoppedWhileAspirating_RecordsWhatIsLeftAsNotExecuted_DisposesTheTip_AndGoesHome()
        {
            Simulator.JobStarting = job =>
            {
                if (job == Job.AspirateFluid)
                {
                    Simulator.JobStarting = null;
                    _controller.NotifyStatus(StatusNotification.Stop);
                }
            };

            StartRun();

            WaitForRunEnd();
            // The dispensions left are recorded as not executed (the first may still run, the stop
            // coming in as it starts).
            Assert.InRange(_project.RobotExecutionEvents.OfType<RobotNotificationSkipDispensionEvent>().Count(), 4, 5);
            Assert.Equal(new[] { Job.DisposeTip, Job.MoveToReference }, Simulator.ExecutedJobs.Skip(Simulator.ExecutedJobs.Count - 2).ToArray());
            Assert.False(RobotApi.IsTipLoaded());
        }

        private static string Describe(TransportCommandBase command)
        {
            var aspiration = command as AspirateFluidTCmd;
            if (aspiration != null)
                return "Aspirate " + aspiration.SourceContent.DisplayName;
            var dispension = command as DispenseFluidTCmd;
            return dispension != null ? "Dispense " + dispension.TargetContent.DisplayName.Split(' ').Take(2).Aggregate((a, b) => a + " " + b) : null;
        }
    }

    /// <summary>
    /// Without a connected robot the handler runs the project in its virtual mode.
    /// </summary>
    public class VirtualRunTests : RobotTestBase
    {
        public VirtualRunTests() : base(false)
        {
        }

        [Fact]
        public void ARunWithoutARobot_RunsInVirtualMode_ToTheEnd()
        {
            StartRun();

            WaitForRunEnd();
            Assert.Empty(Handler.UnexecutedTransportCommands);
            Assert.Empty(_project.RobotExecutionEvents.OfType<RobotExecutionError>());
            Assert.False(_project.ProjectExecutionInfo.IsExecuted);
        }
    }
}
