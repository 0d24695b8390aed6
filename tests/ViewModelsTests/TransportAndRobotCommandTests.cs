/*
 * Runs the transports list and the robot commands against the simulated gateway. The constructor
 * exports a recording View for each dialog interface into the container, keeping it in _views by
 * interface, resets ExecutionParamHolder, builds the project deck with a waste plate and a tip
 * rack, opens it through the base class and collects the controller's status notifications.
 * Results arrive asynchronously, so tests poll with WaitUntil, which pumps this thread's
 * dispatcher, and WaitForRunEnd waits for the RobotIdle notification. Tests act in the middle of a
 * run through Simulator.JobStarting, whose handlers clear themselves so they fire once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Windows.Threading;
using Draviza.Piro.AppController;
using Draviza.Piro.AppController.Services;
using Draviza.Piro.AppController.Services.BrandingService;
using Draviza.Piro.AppController.Services.ProjectService;
using Draviza.Piro.AppController.StatusEvents;
using Draviza.Piro.Domain;
using Draviza.Piro.Domain.ExecutedEvents;
using Draviza.Piro.Domain.FunctionalAreas;
using Draviza.Piro.Domain.Services;
using Draviza.Piro.Domain.Tests;
using Draviza.Piro.Domain.TransportCommands;
using Draviza.Piro.RobotService.DeviceObjects;
using Draviza.Piro.RobotService.DeviceService;
using Draviza.Piro.RobotService.Gateway.Interface.Messaging;
using Draviza.Piro.RobotService.PathFinder;
using Draviza.Piro.RobotService.RobotAPI;
using Draviza.Piro.RobotService.RobotExecution;
using Draviza.Piro.ViewModels.ApplicationCommands;
using Draviza.Piro.ViewModels.ApplicationCommands.Robot;
using Draviza.Piro.ViewModels.ViewModels;
using Draviza.Piro.ViewModels.ViewModels.ManualTransports;
using Draviza.Piro.ViewModels.ViewModels.Password;
using Draviza.Piro.ViewModels.ViewModels.Robot;
using Draviza.Piro.ViewModels.Views;
using Draviza.Piro.ViewModels.Views.Password;
using Draviza.Piro.ViewModels.Views.Robot;
using Draviza.Piro.ViewModels.Views.SpecialTransportCommands;
using Microsoft.Win32;
using RobotSimulator;
using Xunit;

namespace Draviza.Piro.ViewModels.Tests
{
    /// <summary>
    /// The transports list's commands and the robot's, as their view models call them, on a project
    /// opened from a file: samples in A1, A2, a reagent in A4 making the mix in A5, a reaction in B1,
    /// B2 of both, a rack of tips and a waste box. The robot is the simulator (App.config).
    /// </summary>
    public class TransportAndRobotCommandTests : ProgramTestBase
    {
        /// <summary>
        /// One View per exported interface; tests read its DataContext, IsShown and IsClosed
        /// through the interface type.
        /// </summary>
        private readonly Dictionary<Type, View> _views = new Dictionary<Type, View>();
        /// <summary>
        /// Written by the status handler and read by the waits, always under a lock on the list.
        /// </summary>
        private readonly List<StatusNotification> _notifications = new List<StatusNotification>();
        /// <summary>
        /// The project returned by Open; run results are read from it, except where a test opens
        /// another.
        /// </summary>
        private readonly Project _project;

        static TransportAndRobotCommandTests()
        {
            // The program's exe, whose version the start command records, is not loaded here.
            AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Piro") { Version = new Version(2, 3, 45, 6) }, AssemblyBuilderAccess.Run);
        }

        public TransportAndRobotCommandTests()
        {
            // Each view the view models ask for gets its own View.
            Compose<ISpecialTransportCommandAddView>();
            Compose<ISpecialTransportWaitCommandView>();
            Compose<ISpecialTransportCommandResetReactionContentView>();
            Compose<IDetailTransportsListView>();
            Compose<INavigationView>();
            Compose<IRobotStartWizardView>();
            Compose<IRobotMovementView>();
            Compose<ICalibrationView>();
            Compose<ICalibrationEnterServiceCodeView>();
            Compose<IEnterPasswordView>();
            Compose<IRobotPumpParameterServiceView>();
            // A run of an earlier test may have left the tip it held.
            ExecutionParamHolder.GetInstance().Reset();

            PCRSetup project = TestDeck.CreateProject();
            FluidPlate plate;
            SampleGroup samples;
            Reagent reagent;
            Mix mix;
            TestDeck.CreateSampleAndMixReaction(project, out plate, out samples, out reagent, out mix);
            BasePlate basePlate = project.Robot.BasePlate;
            // A reference and a snap arrestor on the base plate for the waste plate.
            basePlate.CreateArrestor(389000, 53000, ArrestorType.ReferencePoint);
            basePlate.CreateArrestor(507500, 53000, ArrestorType.SnapPoint);
            // The waste plate takes the fluid plate's boundaries, with its own arrestor pair and
            // one position holding a WasteBox.
            var wastePlate = new WastePlate(plate.Boundaries);
            wastePlate.CreateArrestor(0, 0, ArrestorType.ReferencePoint);
            wastePlate.CreateArrestor(118500, 0, ArrestorType.SnapPoint);
            wastePlate.CreatePosition(63500, 42500, new WasteBox(60000));
            // Arrestors[4] is an index into the base plate's arrestor list, so adding arrestors
            // before these changes which one the waste plate uses.
            basePlate.AddPlate(wastePlate, basePlate.Arrestors[4]);
            // Each plate as from its own definition; a tip rack's has the place where tips are adjusted.
            foreach (Plate deckPlate in basePlate.Plates)
            {
                deckPlate.Guid = Guid.NewGuid();
            }
            // The project has exactly one tip rack; Single fails otherwise.
            basePlate.Plates.OfType<TipPlate>().Single().CreateTipAdjustmentCoordinates(0, 0, 0);
            _project = Open(project);
            // The pump resolution the run works with.
            _controller.RobotParam.PumpResolution = 100;
            // The name under which a run saves the project first.
            _fileDialog.FileName = Path.Combine(_folder, "Run.piro");
            // Status events are recorded under the same lock the waits read with.
            _controller.NotifyStatusEvent += (sender, e) => { lock (_notifications) _notifications.Add(e.StatusNotification); };
        }

        private SimulatedRobot Simulator
        {
            // The cast holds only while the active gateway is the simulator.
            get { return (SimulatedRobot)_container.GetExportedValue<IMessagingGatewayRegistry>().GetActiveGateway(); }
        }

        [Fact]
        public void ShowingTheTransports_SelectsTheTransportsList_WhosePaneListsThem()
        {
            // The argument true checks the show-transports option.
            _container.GetExportedValue<MainWindowViewModel>().ShowTransportsCommand.Execute(true);

            Assert.True(_controller.IsShowTransportsChecked);
            // The last navigation node is the transports list.
            NavigationItemBaseViewModel node = _container.GetExportedValue<NavigationViewModel>().Items.Last();
            Assert.Equal(new ModelBase[] { node.ModelObject }, _controller.SelectedItems);
            Assert.IsType<FluidTransportsList>(node.ModelObject);
            Assert.True(node.IsSelected);
            var pane = Assert.IsType<DetailTransportsListViewModel>(_container.GetExportedValue<DetailViewModel>().ActiveDetail);
            // The pane fills its list asynchronously, so the test waits for the first item.
            WaitUntil(() => pane.TransportsList.Count > 0);
            // Compared in source-name order, so the pane's own order does not matter.
            Assert.Equal(_project.FluidTransports.OrderBy(transport => transport.Source.SourceName),
                pane.TransportsList.Select(item => item.Transport).OrderBy(transport => transport.Source.SourceName));
        }

        [Fact]
        public void SpecialTransports_AreAddedBeforeTheSelectedOne_MovedUpAndRemoved_AsTheListShows()
        {
            var list = _container.GetExportedValue<DetailTransportsListViewModel>();
            WaitUntil(() => list.TransportsList.Count > 0);
            // The first transport before any special one is added.
            FluidTransport first = list.TransportsList.First().Transport;

            // A wait of 30 s, then the content reset of the reaction, each before the first transport.
            AddSpecialTransport(list, SpecialTransportType.Wait, dialog => ((SpecialTransportWaitCommandViewModel)dialog).WaitDuration = 30);
            // Inserted before the same first ordinary transport, so the list becomes: wait, reset,
            // first.
            AddSpecialTransport(list, SpecialTransportType.ResetReactionContent, dialog =>
            {
                var reset = (SpecialTransportCommandResetReactionContentViewModel)dialog;
                // The project has exactly one reaction to reset.
                reset.ReactionToReset = reset.Reactions.Single();
            });
            WaitUntil(() => list.TransportsList.Count(item => item.IsSpecialFluidTransportCommand) == 2);
            Assert.Equal(new[] { typeof(SpecialFluidTransportWaitCommand), typeof(SpecialFluidTransportResetReactionContentCommand) },
                list.TransportsList.Take(2).Select(item => item.Transport.GetType()));
            Assert.Equal(30, ((SpecialFluidTransportWaitCommand)list.TransportsList[0].Transport).WaitDuration);
            Assert.Same(first, list.TransportsList[2].Transport);

            // Items[1] is the reset; moving it up gives: reset, wait, first.
            var resetItem = new List<object> { list.ManualSortedList.Items[1] };
            Assert.True(list.MoveUpCommand.CanExecute(resetItem));
            list.MoveUpCommand.Execute(resetItem);
            WaitUntil(() => list.TransportsList[0].Transport is SpecialFluidTransportResetReactionContentCommand);
            // The top item cannot move further up.
            Assert.False(list.MoveUpCommand.CanExecute(new List<object> { list.ManualSortedList.Items[0] }));

            // Only special transports can be removed, after the user confirms.
            var waitItem = new List<object> { list.ManualSortedList.Items[1] };
            // Items[2] is an ordinary transport, which cannot be removed.
            Assert.False(list.RemoveSelectedSpecialTransportsCommand.CanExecute(new List<object> { list.ManualSortedList.Items[2] }));
            // "Yes" confirms the removal; the finally block sets "OK" back even if Execute throws.
            AnswerMessageBox("Yes");
            try
            {
                list.RemoveSelectedSpecialTransportsCommand.Execute(waitItem);
            }
            finally
            {
                AnswerMessageBox("OK");
            }
            WaitUntil(() => list.TransportsList.Count(item => item.IsSpecialFluidTransportCommand) == 1);
            // The manual repository now holds only the reset command.
            Assert.Equal(new[] { typeof(SpecialFluidTransportResetReactionContentCommand) },
                _project.ManualFluidTransportRepository.FluidTransports.OfType<FluidTransportCommandBase>().Select(transport => transport.GetType()));
            // After removing the wait the list reads: reset, first.
            Assert.Same(first, list.TransportsList[1].Transport);

            var changed = new List<string>();
            list.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Executing with true turns the option on and raises PropertyChanged for it.
            list.ShouldOptimizePathCommand.Execute(true);
            Assert.True(list.ShouldOptimizePath);
            Assert.Contains("ShouldOptimizePath", changed);
            Assert.Empty(_errors);
        }

        [Fact]
        public void RobotStart_FromTheChecklist_RunsTheProjectOnTheRobot_AndRecordsTheRun()
        {
            // The simulator's pump volume register reads 250500; after the run the controller's
            // PumpVolume is 250000.
            Simulator[RobotPump.Id, RobotPump.Volume] = new object[] { 250500 };
            // With the expiration check on, the wizard adds the message asserted next.
            _controller.IsCheckPumpExpirationDatesEnabled = true;
            var wizard = _container.GetExportedValue<RobotStartWizardViewModel>();
            wizard.ShowDialog(null);
            // The simulated pump has no calibration date: its service cycle cannot be verified.
            Assert.Contains(wizard.Messages, line => line.Message == "The expiration date of the pump with serial number PUMP0001 is expired.");
            // Start stays disabled until every message is ticked; CheckAll ticks all those that
            // can be.
            Assert.False(wizard.StartRobotCommand.CanExecute(wizard.Messages));
            wizard.CheckAll = true;
            Assert.True(wizard.StartRobotCommand.CanExecute(wizard.Messages));

            wizard.StartRobotCommand.Execute(wizard.Messages);

            WaitForRunEnd();
            Assert.Contains(Job.DispenseFluid, Simulator.ExecutedJobs);
            // The run dispensed five times without any execution error.
            Assert.Equal(5, _project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Count(e => e.TransportCommand is DispenseFluidTCmd));
            Assert.Empty(_project.RobotExecutionEvents.OfType<RobotExecutionError>());
            ProjectExecutionInfo info = _project.ProjectExecutionInfo;
            Assert.Equal("02.03.0045 Build: 6", info.SoftwareVersion);
            Assert.Equal("PUMP0001", info.PumpSerialNumber);
            // The run records the file the project was opened from.
            Assert.Equal(Path.Combine(_folder, "Setup.piro"), info.BasedOnProjectName);
            // The project was saved before the run, under the name given with a time stamp.
            Assert.StartsWith(Path.Combine(_folder, "Run"), info.ProjectFileName);
            Assert.True(File.Exists(info.ProjectFileName));
            Assert.Equal(250000, _controller.RobotParam.PumpVolume);
            Assert.Equal(RobotState.Idle, _controller.RobotState);
            Assert.Empty(_errors);
        }

        [Fact]
        public void RobotStartWizard_AsksForLevelSensing_WhenAStorageTakesWhatIsLeftOfTheSamples()
        {
            // A storage of the samples in B3, B4, no volume set (as StorageComponentCreateUCmd makes it);
            // samples with IDs and a mix of predefined volume: the project has no messages.
            StorageArea storageArea = TestDeck.CreateArea<StorageArea>(_project, _project.Robot.BasePlate.Plates.OfType<FluidPlate>().Single(), 8, 9);
            TestDeck.AddComponent(TestDeck.CreateDefinition(storageArea, new StorageDefinition(), "Storage 1"), new StorageComponent(),
                _project.FindFunctionalArea<SampleArea>().PositionGroups.Single() as ITransportSource);
            // Lays out the storage positions without a given argument.
            storageArea.RearrangePositions(null);
            foreach (Sample sample in _project.FindFunctionalArea<SampleArea>().ContentList)
                sample.Id = sample.DisplayName;
            _project.FindFunctionalArea<MixArea>().ContentList.OfType<Mix>().Single().VolumeDetection = MixVolumeDetection.Predefined;
            // Reopened, so the storage is in the run; results are read from project, not _project.
            Project project = Open(_project);
            var wizard = _container.GetExportedValue<RobotStartWizardViewModel>();
            var options = _container.GetExportedValue<MainWindowViewModel>();

            // With the option off the wizard shows a warning whose checkbox is disabled, so
            // CheckAll cannot tick it and Start stays disabled.
            options.ShouldUseLevelsensingForDefinedWells = false;
            wizard.ShowDialog(null);
            Assert.Contains(wizard.Messages, line => line.Message == "RobotLevelSensingIsNotActiveWarning" && !line.IsCheckboxEnabled);
            wizard.CheckAll = true;
            Assert.False(wizard.StartRobotCommand.CanExecute(wizard.Messages));
            // The ribbon's option on: the run starts and fills the storage.
            options.ShouldUseLevelsensingForDefinedWells = true;
            // Showing the wizard again builds its messages anew under the changed option.
            wizard.ShowDialog(null);
            Assert.DoesNotContain(wizard.Messages, line => line.Message == "RobotLevelSensingIsNotActiveWarning");
            wizard.CheckAll = true;
            wizard.StartRobotCommand.Execute(wizard.Messages);
            WaitForRunEnd();
            // One dispense into a storage content for each of the two storage positions.
            Assert.Equal(2, project.RobotExecutionEvents.OfType<RobotExecutionEvent>().Select(e => e.TransportCommand)
                .OfType<DispenseFluidTCmd>().Count(d => d.TargetContent.GetType() == typeof(StorageContent)));
        }

        [Fact]
        public void ContinuousRun_RunsTheTwoProjectsChosen_WaitsAfterAPause_AndStops()
        {
            // The project with a second tip rack (below the first), saved as two projects.
            BasePlate basePlate = _project.Robot.BasePlate;
            // A second arrestor pair below the first rack, for the second tip rack.
            basePlate.CreateArrestor(151500, 200000, ArrestorType.ReferencePoint);
            basePlate.CreateArrestor(270000, 200000, ArrestorType.SnapPoint);
            TipPlate secondRack = TestDeck.CreateTipRack(basePlate.Plates.OfType<TipPlate>().Single());
            secondRack.Guid = Guid.NewGuid();
            secondRack.CreateTipAdjustmentCoordinates(0, 0, 0);
            // Arrestors[6] is again an index into the arrestor list, here the first of the pair
            // just created.
            basePlate.AddPlate(secondRack, basePlate.Arrestors[6]);
            string first = Path.Combine(_folder, "First.piro"), second = Path.Combine(_folder, "Second.piro");
            _container.GetExportedValue<IProjectService>().SaveProject(_project, first);
            // The second project is a byte copy of the first.
            File.Copy(first, second);
            var main = _container.GetExportedValue<MainWindowViewModel>();
            main.ContinuousProjectRunProjectFile1 = first;
            main.ContinuousProjectRunProjectFile2 = second;
            // Tips are taken from the first rack and returned to the last.
            main.ContinuousProjectRunSelectedSourceTipRack = main.TipRacks.First();
            main.ContinuousProjectRunSelectedTargetTipRack = main.TipRacks.Last();
            bool couldPause = false;
            Simulator.JobStarting = job =>
            {
                if (job == Job.AspirateFluid)
                {
                    Simulator.JobStarting = null;
                    // During the run Pause must be possible while the window's robot-state gate is
                    // closed.
                    couldPause = main.ContinuousProjectRunPauseCommand.CanExecute(null) && !_controller.IsEnabledForCurrentRobotState;
                    main.ContinuousProjectRunPauseCommand.Execute(null);
                }
            };

            // Paused during the first project, the run waits after it; Start goes on with the second.
            Assert.True(main.ContinuousProjectRunStartCommand.CanExecute(null));
            main.ContinuousProjectRunStartCommand.Execute(null);
            // Pausing is the state in which the continuous run waits after the first project.
            WaitUntil(() => _controller.RobotState == RobotState.Pausing);
            Assert.True(couldPause);
            Assert.Equal(first, _controller.GetCurrentProject().ProjectExecutionInfo.BasedOnProjectName);
            // The pause did not cut the first project short: all five dispenses ran.
            Assert.Equal(5, _controller.GetCurrentProject().RobotExecutionEvents.OfType<RobotExecutionEvent>().Count(e => e.TransportCommand is DispenseFluidTCmd));
            Simulator.JobStarting = job =>
            {
                if (job == Job.AspirateFluid)
                {
                    Simulator.JobStarting = null;
                    // Stops at the first aspirate of the second project.
                    main.ContinuousProjectRunStopCommand.Execute(null);
                }
            };
            Assert.True(main.ContinuousProjectRunStartCommand.CanExecute(null));
            main.ContinuousProjectRunStartCommand.Execute(null);

            // Stop ends the second project's run and the continuous run.
            WaitUntil(() =>
            {
                lock (_notifications) return _notifications.Contains(StatusNotification.RunFinished);
            });
            Assert.Equal(second, _controller.GetCurrentProject().ProjectExecutionInfo.BasedOnProjectName);
            // The second project's run ends with one stop event, and the continuous run is off.
            Assert.Single(_controller.GetCurrentProject().RobotExecutionEvents.OfType<RobotExecutionStopEvent>());
            Assert.False(_controller.IsContinuousProjectRun);
            Assert.Empty(_errors);
        }

        [Fact]
        public void CreatingASampleGroupFromTheDeckMenu_IsOffWhileTheRobotRuns_SoTheProjectRunKeepsWhatItHeld()
        {
            var create = new SampleGroupCreateAppCmd(_controller);
            // Two positions without a functional area, where a sample group could be created.
            Position[] free = _project.Robot.BasePlate.Plates.OfType<FluidPlate>().Single().Positions.Where(p => p.FunctionalArea == null).Take(2).ToArray();
            _controller.SetSelectedItems(free);
            Assert.True(create.CanExecute(null));
            bool couldCreate = true;
            // Fires on the first job of any kind and asks the command as the menu would.
            Simulator.JobStarting = job =>
            {
                Simulator.JobStarting = null;
                _controller.SetSelectedItems(free);
                // As the menu does: run when enabled.
                couldCreate = create.CanExecute(null);
                if (couldCreate)
                    create.Execute(null);
            };

            new RobotStartAppCmd(_controller).Execute(null);

            WaitForRunEnd();
            Assert.False(couldCreate);
            // The project still has its single sample group.
            Assert.Single(_project.FindFunctionalArea<SampleArea>().PositionGroups);
            Assert.Empty(_errors);
        }

        [Fact]
        public void RobotStop_StopsTheRunningProject_AndPauseSetsTheIdleRobotPaused()
        {
            var pause = new RobotPauseAppCmd(_controller);
            var stop = new RobotStopAppCmd(_controller);
            bool couldPause = true;
            Simulator.JobStarting = job =>
            {
                if (job == Job.AspirateFluid)
                {
                    Simulator.JobStarting = null;
                    // Pause must be enabled during the run; Stop follows right after.
                    couldPause = pause.CanExecute(null);
                    stop.Execute(null);
                }
            };

            new RobotStartAppCmd(_controller).Execute(null);

            WaitForRunEnd();
            Assert.True(couldPause);
            Assert.Single(_project.RobotExecutionEvents.OfType<RobotExecutionStopEvent>());
            // The dispenses left after the stop are recorded as skipped; the range allows four or
            // five.
            Assert.InRange(_project.RobotExecutionEvents.OfType<RobotNotificationSkipDispensionEvent>().Count(), 4, 5);
            // After a stop the robot's last job is the move to its reference.
            Assert.Equal(Job.MoveToReference, Simulator.ExecutedJobs.Last());

            Assert.True(pause.CanExecute(null));
            // Pausing the idle robot sets the controller to Pause.
            pause.Execute(null);
            Assert.Equal(RobotState.Pause, _controller.RobotState);
            Assert.Empty(_errors);
        }

        [Fact]
        public void FinishedRun_IsSavedWithItsPostRunReports_WhichTheRibbonOpens_AndTheWindowClosesOnlyOutsideTheRun()
        {
            var projectService = _container.GetExportedValue<IProjectService>();
            // The window's close rule: at a fresh start (Unplanned) it closes, during a run not.
            Assert.Equal(RobotState.Unplanned, _controller.RobotState);
            Assert.True(_controller.IsEnabledForCurrentRobotState);
            bool closableDuringRun = true;
            Simulator.JobStarting = job =>
            {
                Simulator.JobStarting = null;
                // The window's close rule read while a job runs.
                closableDuringRun = _controller.IsEnabledForCurrentRobotState;
            };

            new RobotStartAppCmd(_controller).Execute(null);

            // The run's end is told on this thread's dispatcher, after the save it causes.
            WaitUntil(() =>
            {
                lock (_notifications) return _notifications.Contains(StatusNotification.RunFinished);
            });
            Assert.False(closableDuringRun);
            Assert.True(_controller.IsEnabledForCurrentRobotState);
            // The project's location after the run's save; its post-run PDF is looked up there.
            string location = _project.ProjectLocation;
            Assert.True(projectService.HasPdfPostRunReport(location));

            // The file is named after the project with the report type as suffix: Run…pdf becomes
            // Run…_OnlyErrorsAndWarnings.pdf.
            string report = Path.Combine(Path.GetTempPath(), Branding.ProductName, "PostRunReport",
                Path.GetFileNameWithoutExtension(location) + "_OnlyErrorsAndWarnings.pdf");
            // Test mode, restored in the finally block, keeps the command from handing the file to
            // a viewer.
            ApplicationContext.Context().ItestMode = true;
            try
            {
                _container.GetExportedValue<MainWindowViewModel>().ShowPostRunReportCommand.Execute(PostRunReportType.OnlyErrorsAndWarnings);
            }
            finally
            {
                ApplicationContext.Context().ItestMode = false;
            }
            // The file written matches the bytes the service gives for that report type.
            Assert.Equal(projectService.GetPdfPostRunReportBytes(location, PostRunReportType.OnlyErrorsAndWarnings), File.ReadAllBytes(report));
            File.Delete(report);
            Assert.Empty(_errors);
        }

        [Fact]
        public void PreRunReport_IsRenderedToAFileNamedAfterTheProject()
        {
            var wizard = _container.GetExportedValue<RobotStartWizardViewModel>();
            // Named after Setup.piro, the file the project was opened from.
            string report = Path.Combine(Path.GetTempPath(), Branding.ProductName, "PreRunReport", "Setup.pdf");
            // In test mode the command does not open the file with the system's viewer.
            ApplicationContext.Context().ItestMode = true;
            try
            {
                wizard.ShowPreRunReportCommand.Execute(null);
            }
            finally
            {
                ApplicationContext.Context().ItestMode = false;
            }

            // Read as text, so the group and reaction names must appear in it as plain text.
            string text = File.ReadAllText(report);
            File.Delete(report);
            Assert.Contains("Sample Group 1", text);
            Assert.Contains("Reaction 1", text);
            Assert.Empty(_warnings);
        }

        [Fact]
        public void MovementAndCalibration_MoveTheRobotByTheirSteps_AndTheCalibrationOffersTheOffsetsMovedByForSaving()
        {
            // At a fresh start the robot is at rest: the jog buttons are enabled.
            var movement = _container.GetExportedValue<RobotMovementViewModel>();
            movement.ShowDialog(null);
            // One x+ and one Z- step leave the simulator at X 1000, Y 0, Z 199000, and RobotZPos
            // shows the same Z.
            Assert.True(movement.MoveOffsetCommand.CanExecute("x+"));
            movement.MoveOffsetCommand.Execute("x+");
            movement.MoveOffsetCommand.Execute("Z-");
            Assert.Equal(new object[] { 1000, 0, 199000 }, RobotPosition());
            Assert.Equal(199000, movement.RobotZPos);

            var calibration = _container.GetExportedValue<CalibrationViewModel>();
            // Save is disabled until the calibration has moved.
            Assert.False(calibration.SaveSettingsCommand.CanExecute(null));
            calibration.MoveOffsetCommand.Execute("x+");
            calibration.MoveOffsetCommand.Execute("x+");
            calibration.MoveOffsetCommand.Execute("y-");
            // Two x+ steps and one y- step give offsets of 0.2 and -0.1 mm, so each calibration
            // step is 0.1 mm.
            Assert.Equal(new object[] { 275200, 94900, 117000 }, RobotPosition());
            // What saving adds to the calibration position. Saving itself (Execute) ends by clearing
            // the deck drawing's calibration utility, a WPF element that Mono cannot load.
            Assert.Equal(new[] { 0.2, -0.1, 0 }, new[] { calibration.XOffsetMm, calibration.YOffsetMm, calibration.ZOffsetMm });
            Assert.True(calibration.SaveSettingsCommand.CanExecute(null));
            Assert.Empty(_errors);
        }

        private IEnumerable<object> RobotPosition()
        {
            // The simulator's register for each axis is an array whose first element is the
            // position.
            return new[] { RobotAxes.X, RobotAxes.Y, RobotAxes.Z }.Select(axis => Simulator[RobotAxes.Id, axis][0]);
        }

        [Fact]
        public void PumpParametersSave_RemembersTheFileChosen_TellsTheUserWhereExcelCannotWriteIt_AndClosesTheView()
        {
            // The settings key is removed in the finally block, without failing if it was never
            // made.
            string key = Branding.RegistryRoot + @"\Settings\PumpParameterService";
            _fileDialog.FileName = Path.Combine(_folder, "Pump.xlsx");
            var service = _container.GetExportedValue<RobotPumpParameterServiceViewModel>();
            try
            {
                Assert.True(service.SaveToExcelCommand.CanExecute(null));
                service.SaveToExcelCommand.Execute(null);

                // The key stores the full file name chosen, not only its folder.
                Assert.Equal(_fileDialog.FileName, Registry.CurrentUser.OpenSubKey(key).GetValue("LastUsedDirectory"));
                // The parameters read from the robot go into the file through Excel's automation,
                // which Mono cannot start: the user is warned, nothing is written.
                Assert.Single(_warnings);
                Assert.False(File.Exists(_fileDialog.FileName));
                Assert.True(_views[typeof(IRobotPumpParameterServiceView)].IsClosed);
                Assert.Empty(_errors);
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
        }

        [Fact]
        public void ServicePasswordAndCalibrationServiceCode_RefuseEveryEntry()
        {
            var password = _container.GetExportedValue<EnterPasswordViewModel>();
            password.ShowDialog(null, PasswordTargetDialog.LoadSavePumpParameters);
            // The empty string, a guess and null are each submitted with OK.
            foreach (string entry in new[] { "", "service", null })
            {
                password.Password = entry;
                password.OkCommand.Execute(null);
            }
            // None opened the pump parameter view, and the password dialog stayed open.
            Assert.False(_views[typeof(IRobotPumpParameterServiceView)].IsShown);
            Assert.False(_views[typeof(IEnterPasswordView)].IsClosed);

            var serviceCode = _container.GetExportedValue<CalibrationEnterServiceCodeViewModel>();
            serviceCode.ShowDialog(null);
            serviceCode.ServiceCode = "0000";
            serviceCode.OkCommand.Execute(null);
            Assert.False(_views[typeof(ICalibrationView)].IsShown);
            // The one warning is the invalid service code; the calibration view did not open.
            Assert.Equal(new[] { "The service code you have entered is invalid." }, _warnings);
        }

        /// <summary>
        /// Opens the add dialog with the first transport of the list selected, picks the kind, gives
        /// its values as the user does, and adds.
        /// </summary>
        private void AddSpecialTransport(DetailTransportsListViewModel list, SpecialTransportType type, Action<object> giveValues)
        {
            // The first ordinary transport; the special one is inserted before it.
            var selection = new List<object> { list.TransportsList.First(item => !item.IsSpecialFluidTransportCommand) };
            Assert.True(list.OpenAddCommandViewCommand.CanExecute(selection));
            list.OpenAddCommandViewCommand.Execute(selection);
            // The add dialog's view model is whatever the command put in the View's DataContext.
            var dialog = (SpecialTransportCommandAddViewModel)_views[typeof(ISpecialTransportCommandAddView)].DataContext;
            dialog.SelectedSpecialTransportType = type;
            // Add stays disabled until the chosen kind's values are given.
            Assert.False(dialog.AddCommand.CanExecute(null));
            // The inner view model's type depends on the kind chosen, so giveValues casts it.
            giveValues(dialog.InnerViewModel);
            dialog.AddCommand.Execute(null);
        }

        private void Compose<TView>() where TView : class
        {
            var view = new View();
            _views[typeof(TView)] = view;
            // View implements every interface composed here, so the cast yields the same instance
            // exported as TView.
            _container.ComposeExportedValue<TView>(view as TView);
        }

        /// <summary>
        /// Runs this thread's dispatcher, where the transport creation posts its results, until the
        /// condition holds (10 s at most).
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.ElapsedMilliseconds < 10000)
            {
                // The frame ends once a Background-priority callback runs, so queued work of
                // higher priority, such as posted results, runs first.
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                // Between polls; the loop gives up after 10000 ms.
                Thread.Sleep(20);
            }
            // Fails the test if the condition still does not hold after the timeout.
            Assert.True(condition());
        }

        private void WaitForRunEnd()
        {
            WaitUntil(() =>
            {
                // RobotIdle is the notification that marks the end of a run here.
                lock (_notifications) return _notifications.Contains(StatusNotification.RobotIdle);
            });
        }

        /// <summary>
        /// A dialog that records being shown and closed; the test answers for the user through its
        /// view model (DataContext).
        /// </summary>
        private class View : ISpecialTransportCommandAddView, ISpecialTransportWaitCommandView, ISpecialTransportCommandResetReactionContentView,
            IDetailTransportsListView, IRobotStartWizardView, IRobotMovementView, ICalibrationView, ICalibrationEnterServiceCodeView,
            IEnterPasswordView, IRobotPumpParameterServiceView, INavigationView
        {
            public object DataContext { get; set; }

            public NavigationViewModel ViewModel { get; set; }

            public bool IsShown { get; private set; }

            public bool IsClosed { get; private set; }

            /// <summary>
            /// Records the showing and answers true at once; the test then works on DataContext.
            /// </summary>
            public bool? ShowDialog(object owner)
            {
                IsShown = true;
                IsClosed = false;
                return true;
            }

            public void Close()
            {
                // IsShown stays true after closing.
                IsClosed = true;
            }
        }
    }
}
